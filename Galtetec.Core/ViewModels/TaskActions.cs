namespace Galtetec.Core.ViewModels
{
    public enum TaskActions
    {
        /// <summary>
        /// Only two outcomes are defined, so any task action maps to one of them.
        /// </summary>
        Positive,
        Main = Positive,
        Negative
    }
}
