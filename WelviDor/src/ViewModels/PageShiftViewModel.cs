/*
 * Wraps a ShiftModel so a shift page can bind to it.
 */
using WelnoVex.Models;

namespace WelviDor.ViewModels
{
    public class PageShiftViewModel
    {
        public ShiftModel Model { get; private set; }
        
        public PageShiftViewModel(ShiftModel model) { Model = model; }
    }
}
