// Stand-in for Rhino's RhinoCommon SDK: command results and object picking (the stand-in's user picks for itself).
using System.Collections.Generic;
using System.Linq;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Rhino.Commands
{
    public enum Result
    {
        Success = 0,
        Cancel = 1,
        Nothing = 2,
        Failure = 3
    }
}

namespace Rhino.Input
{
    public enum GetResult
    {
        NoResult = 0,
        Cancel = 1,
        Nothing = 2,
        Option = 3,
        Number = 4,
        Point = 8,
        Object = 17,
        String = 18
    }
}

namespace Rhino.Input.Custom
{
    using Rhino.Commands;

    public delegate bool GetObjectGeometryFilter(RhinoObject rhObject, GeometryBase geometry, ComponentIndex componentIndex);

    /// <summary>
    /// Picks objects of RhinoDoc.ActiveDoc: the selected ones that pass the filter when pre-selection is
    /// allowed and there are any, otherwise every object that passes the filter, up to the maximum.
    /// </summary>
    public class GetObject
    {
        private GetObjectGeometryFilter filter;
        private bool preSelect = true;
        private List<ObjRef> picked = new List<ObjRef>();
        private Result result = Result.Nothing;

        private string prompt = "";

        public void SetCommandPrompt(string prompt)
        {
            this.prompt = prompt;
        }

        public void DisablePreSelect()
        {
            preSelect = false;
        }

        public void SetCustomGeometryFilter(GetObjectGeometryFilter filter)
        {
            this.filter = filter;
        }

        /// <summary>Picks up to maximumNumber objects (no limit when it is 0 or less); fewer than minimumNumber is a cancel.</summary>
        public GetResult GetMultiple(int minimumNumber, int maximumNumber)
        {
            RhinoApp.WriteLine(prompt);
            var doc = RhinoDoc.ActiveDoc;
            var candidates = doc == null
                ? new List<RhinoObject>()
                : doc.Objects.Where(o => filter == null || filter(o, o.Geometry, ComponentIndex.Unset)).ToList();
            if (preSelect && candidates.Any(o => o.Selected))
            {
                candidates = candidates.Where(o => o.Selected).ToList();
            }
            var chosen = maximumNumber > 0 ? candidates.Take(maximumNumber).ToList() : candidates;
            if (chosen.Count < minimumNumber)
            {
                picked = new List<ObjRef>();
                result = Result.Cancel;
                return GetResult.Cancel;
            }
            chosen.ForEach(o => o.Selected = true);
            picked = chosen.Select(o => new ObjRef(o.Id)).ToList();
            result = picked.Count == 0 ? Result.Nothing : Result.Success;
            return picked.Count == 0 ? GetResult.Nothing : GetResult.Object;
        }

        public Result CommandResult() => result;

        public ObjRef[] Objects() => picked.ToArray();
    }
}
