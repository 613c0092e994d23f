namespace ZalteVan.DORVADEX.Validation
{
    /// <summary>
    /// Test that classes are set up correctly.
    /// </summary>
    internal interface IValidate
    {
        void Validate();
    }
}
