/*
 * TextLabel pairs a point with a text, both set once, and Meta carries a fit score that can be
 * changed at any time.
 */
using Geometry;

namespace Yolo.PlanLibrary
{
    public class TextLabel
    {
        public PFPoint InsertPoint { get; }
        public string Text { get; }

        public TextLabel(PFPoint insertPoint, string text)
        {
            InsertPoint = insertPoint;
            Text = text;
        }
    }
}

namespace Yolo.PlanLibrary.Meta
{
    public class Meta
    {
        public double FitScore { get; set; }
    }
}
