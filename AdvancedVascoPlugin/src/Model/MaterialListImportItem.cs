/*
 * Plain data holder for one imported material row: process number, material id and label, take
 * rate, count and prize.
 */
namespace AdvancedVascoPlugin.Model
{
    public class MaterialListImportItem
    {
        public string ProcessNumber { get; set; }
        public string MaterialId { get; set; }
        public string MaterialLabel { get; set; }
        public double TakeRate { get; set; }
        public double Count { get; set; }

        public double Prize { get; set; }
    }
}
