namespace CyneZo.Framework.Mobile.UI.ImageProcessing.DocumentValidators
{
    /// <summary>
    /// A rule a detected document is held to; the camera view keeps the ones registered with it.
    /// </summary>
    public interface IDocumentValidator
    {
    }

    public class PositionValidator : IDocumentValidator
    {
        public static readonly PositionValidator Default = new PositionValidator();
    }

    public class RatioValidator : IDocumentValidator
    {
        public static readonly RatioValidator Default = new RatioValidator();
    }

    public class CosinusValidator : IDocumentValidator
    {
        public static readonly CosinusValidator Default = new CosinusValidator();
    }

    public class AreaValidator : IDocumentValidator
    {
        public static readonly AreaValidator Default = new AreaValidator();
    }
}
