namespace Jalvolix
{
    // The interface language.
    public enum Language
    {
        /// <summary>
        /// English is zero, so an unset Language reads as English.
        /// </summary>
        English,
        Spanish
    }
}
