namespace EMLConverter
{
    /// <summary>
    /// Holds the one Class1 object that the screens share.
    /// </summary>
    public static class Constants
    {
        public static Class1 class1Obj;
    }
}
