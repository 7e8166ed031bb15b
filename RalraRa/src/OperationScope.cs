/*
 * Temporarily changes four global Visio application settings for the length of a using block and
 * puts them back on Dispose. The field initializers read the current values before the constructor
 * body runs, so what Dispose restores is the state from just before the scope opened.
 */
using Microsoft.Office.Interop.Visio;
using System;

namespace RalraRa
{
    public sealed class OperationScope : IDisposable
    {
        [Flags]
        public enum ScopeType
        {
            None = 0,
            DeferRecalc = 1 << 1,
            DisableEvents = 1 << 2,
            HideChanges = 1 << 3,
            DisableScreenUpdating = 1 << 4,

            All = DeferRecalc | DisableEvents | HideChanges | DisableScreenUpdating
        }

        private short oldDeferRecalc = Globals.Application.DeferRecalc;
        private short oldEventsEnabled = Globals.Application.EventsEnabled;
        private bool oldShowChanges = Globals.Application.ShowChanges;
        private short oldScreenUpdating = Globals.Application.ScreenUpdating;

        /// <summary>
        /// Every setting is written, not only the flagged ones: ScopeType.None turns DeferRecalc
        /// off and leaves events, ShowChanges and screen updating on.
        /// </summary>
        public OperationScope(ScopeType scope)
        {
            Globals.Application.DeferRecalc = scope.HasFlag(ScopeType.DeferRecalc) ? (short)1 : (short)0;
            Globals.Application.EventsEnabled = scope.HasFlag(ScopeType.DisableEvents) ? (short)0 : (short)1;
            Globals.Application.ShowChanges = scope.HasFlag(ScopeType.HideChanges) ? false : true;
            Globals.Application.ScreenUpdating = scope.HasFlag(ScopeType.DisableScreenUpdating) ? (short)0 : (short)1;
        }

        public void Dispose()
        {
            Globals.Application.ShowChanges = oldShowChanges;
            Globals.Application.EventsEnabled = oldEventsEnabled;
            Globals.Application.DeferRecalc = oldDeferRecalc;
            Globals.Application.ScreenUpdating = oldScreenUpdating;
        }
    }
}
