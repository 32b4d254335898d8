// Stand-in for Rhino's RhinoCommon SDK: document objects, attributes, layers and block definitions.
using System;
using System.Linq;
using System.Collections.Generic;
using Rhino.Geometry;

namespace Rhino.DocObjects
{
    [Flags]
    public enum ObjectType : uint
    {
        None = 0,
        Point = 1,
        PointSet = 2,
        Curve = 4,
        Surface = 8,
        Brep = 0x10,
        Mesh = 0x20,
        Annotation = 0x200,
        InstanceDefinition = 0x800,
        InstanceReference = 0x1000,
        TextDot = 0x2000,
        Hatch = 0x10000,
        Extrusion = 0x40000000,
        AnyObject = 0xFFFFFFFF
    }

    public class ObjectAttributes
    {
        public int LayerIndex { get; set; }
        public int DisplayOrder { get; set; }

        internal ObjectAttributes Duplicate() => new ObjectAttributes { LayerIndex = LayerIndex, DisplayOrder = DisplayOrder };
    }

    public class Layer
    {
        public string Name { get; set; } = "";

        /// <summary>Position in the document's layer table (-1 until added).</summary>
        public int Index { get; internal set; } = -1;

        public bool IsLocked { get; set; }
    }

    /// <summary>An object of the document: its geometry (a copy of what was added) and attributes.</summary>
    public class RhinoObject
    {
        internal RhinoObject(GeometryBase geometry, ObjectAttributes attributes)
        {
            Geometry = geometry;
            Attributes = attributes?.Duplicate() ?? new ObjectAttributes();
        }

        public Guid Id { get; } = Guid.NewGuid();
        public GeometryBase Geometry { get; protected set; }
        public ObjectAttributes Attributes { get; set; }

        public virtual ObjectType ObjectType => Geometry switch
        {
            Point _ => ObjectType.Point,
            Curve _ => ObjectType.Curve,
            Brep _ => ObjectType.Brep,
            Extrusion _ => ObjectType.Extrusion,
            Hatch _ => ObjectType.Hatch,
            TextEntity _ => ObjectType.Annotation,
            _ => ObjectType.None
        };

        internal bool Selected { get; set; }
    }

    public class TextObject : RhinoObject
    {
        internal TextObject(TextEntity text, ObjectAttributes attributes) : base(text, attributes)
        {
        }

        public string DisplayText => ((TextEntity)Geometry).PlainText;

        public override ObjectType ObjectType => ObjectType.Annotation;
    }

    /// <summary>A block definition: named geometry placed relative to its base point.</summary>
    public class InstanceDefinition
    {
        private readonly RhinoObject[] objects;

        internal InstanceDefinition(string name, int index, IEnumerable<GeometryBase> geometry)
        {
            Name = name;
            Index = index;
            objects = geometry.Select(g => new RhinoObject(g, null)).ToArray();
        }

        public string Name { get; }
        public int Index { get; }

        public RhinoObject[] GetObjects() => objects.ToArray();
    }

    /// <summary>
    /// A placed block. Its geometry is the definition's bounding box transformed into place, or a point
    /// (the box centre, or the insertion point when the definition is empty) when the box has no plan extent.
    /// </summary>
    public class InstanceObject : RhinoObject
    {
        internal InstanceObject(InstanceDefinition definition, Transform xform) : base(null, null)
        {
            InstanceDefinition = definition;
            InstanceXform = xform;
            var box = BoundingBox.Unset;
            foreach (var obj in definition.GetObjects())
            {
                box.Union(obj.Geometry.GetBoundingBox(true));
            }
            var flat = !box.IsValid || box.Max.X <= box.Min.X || box.Max.Y <= box.Min.Y;
            var geometry = flat ? new Point(box.IsValid ? box.Center : Point3d.Origin) : (GeometryBase)box.ToBrep();
            geometry.Transform(xform);
            Geometry = geometry;
        }

        public InstanceDefinition InstanceDefinition { get; }
        public Transform InstanceXform { get; }

        public override ObjectType ObjectType => ObjectType.InstanceReference;
    }

    /// <summary>A picked object, known by its id.</summary>
    public class ObjRef
    {
        internal ObjRef(Guid id)
        {
            ObjectId = id;
        }

        public Guid ObjectId { get; }
    }
}
