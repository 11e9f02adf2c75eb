namespace DL500.Utilities {
    /// <summary>
    /// дополнительный перевод значения в строку
    /// </summary>
    public delegate string ValueTranslator(string format, string value);
}
