// Stand-in for the Visio interop enumerations: only the members the add-in names, with Visio's
// numbers where they matter to callers.
namespace Microsoft.Office.Interop.Visio
{
    public enum VisSectionIndices
    {
        visSectionObject = 1,
        visSectionCharacter = 3,
        visSectionParagraph = 4,
        visSectionConnectionPts = 7,
        visSectionAction = 240,
        visSectionUser = 242,
        visSectionProp = 243
    }

    public enum VisRowIndices
    {
        visRowLast = -2,
        visRowParagraph = 0,
        visRowLine = 2,
        visRowFill = 3,
        visRowEvent = 5,
        visRowText = 11,
        visRowGroup = 22,
        visRowOtherEffectProperties = 46
    }

    public enum VisCellIndices
    {
        visFillForegnd = 0,
        visFillForegndTrans = 1,
        visFillBkgnd = 2,
        visFillPattern = 4,
        visFillShdwForegnd = 5,
        visFillShdwForegndTrans = 6,
        visFillShdwPattern = 9,
        visFillShdwOffsetX = 10,
        visFillShdwOffsetY = 11,
        visFillShdwType = 12,
        visFillShdwScaleFactor = 15,
        visFillShdwBlur = 16,
        visFillShdwShow = 17,
        visLineColorTrans = 9,
        visGlowColor = 0,
        visGlowColorTrans = 1,
        visGlowSize = 2,
        visActionMenu = 0,
        visActionAction = 3,
        visEvtCellDblClick = 2,
        visGroupSelectMode = 0,
        visHorzAlign = 6,
        visTxtBlkBkgnd = 5,
        visCharacterFont = 0,
        visCharacterColor = 1,
        visCharacterSize = 7,
        visCnnctX = 0,
        visCnnctY = 1,
        visCnnctDirX = 2,
        visCnnctDirY = 3,
        visCnnctType = 4
    }

    public enum VisRowTags
    {
        visTagDefault = 0,
        visTagCnnctNamed = 185,
        visTagCnnctNamedABCD = 186
    }

    public enum VisSelectArgs
    {
        visDeselect = 1,
        visSelect = 2
    }

    public enum VisOpenSaveArgs
    {
        visOpenDocked = 4,
        visOpenHidden = 64,
        visOpenDeclineAutoRefresh = 512
    }

    public enum VisDeleteFlags
    {
        visDeleteNormal = 0
    }

    public enum VisExistsFlags
    {
        visExistsAnywhere = 0,
        visExistsLocally = 1
    }

    public enum VisGluedShapesFlags
    {
        visGluedShapesIncoming1D = 1,
        visGluedShapesOutgoing1D = 2
    }

    public enum VisUnitCodes
    {
        visNoCast = 252
    }
}
