/*
 * Stand-in for FFImageLoading.Forms: CachedImage is a plain Image that keeps its transformations.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace FFImageLoading.Work
{
    public interface ITransformation
    {
        string Key { get; }
    }
}

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
        public List<Work.ITransformation> Transformations { get; set; } = new List<Work.ITransformation>();
    }
}
