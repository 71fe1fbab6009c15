/*
 * Stand-in for FFImageLoading.Transformations: the blur a CachedImage is drawn with (no renderer
 * draws it here).
 */
namespace FFImageLoading.Transformations
{
    public class BlurredTransformation : Work.ITransformation
    {
        public double Radius { get; set; }
        public string Key => "BlurredTransformation,radius=" + Radius;
    }
}
