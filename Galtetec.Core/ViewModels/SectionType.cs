namespace Galtetec.Core.ViewModels
{
    // types of home list section
    public enum SectionType
    {
        /// <summary>
        /// Each value groups several list sections, split by who created the task and who it is
        /// for.
        /// </summary>
        New,            // sections: New, New For Me, New By Me
        InWork,         // sections: In Work, In Work For Me, In Work By Me
        Completed,      // sections: Completed By Me, Completed For Me
        Periodic        // sections: Periodic By Me, Periodic For Me
    }
}
