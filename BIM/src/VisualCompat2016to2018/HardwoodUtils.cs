using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB.Visual;

namespace BIM.VisualCompat2016to2018 {
    /// <summary>the Hardwood surface finish type of Hardwood structure.</summary>
    public enum HardwoodFinishType
    {
        Gloss = 0,
        Semigloss = 1,
        Satin = 2,
        Unfinished = 3,
    }

    ////--------------------------------------------------

    /// <summary>the Hardwood surface imperfections type of Hardwood structure.</summary>
    public enum HardwoodImperfectionsType
    { 
        None = 0,
		Automatic = 1,
		Custom = 2,
    }

    ////--------------------------------------------------

    /// <summary>the Hardwood tinit type of Hardwood structure.</summary>
    public enum HardwoodTintEnabledType
    { 
		NoColor = 0,
		ColorChoice = 1,
    }
}
