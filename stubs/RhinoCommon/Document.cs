// Stand-in for Rhino's RhinoCommon SDK: the application, the document and its tables.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Geometry;

namespace Rhino
{
    public enum UnitSystem
    {
        None = 0,
        Angstroms = 12,
        Nanometers = 13,
        Microns = 1,
        Millimeters = 2,
        Centimeters = 3,
        Decimeters = 14,
        Meters = 4,
        Dekameters = 15,
        Hectometers = 16,
        Kilometers = 5,
        Megameters = 17,
        Gigameters = 18,
        Microinches = 6,
        Mils = 7,
        Inches = 8,
        Feet = 9,
        Yards = 19,
        Miles = 10,
        PrinterPoints = 20,
        PrinterPicas = 21,
        NauticalMiles = 22,
        AstronomicalUnits = 23,
        LightYears = 24,
        Parsecs = 25,
        CustomUnits = 11,
        Unset = 255
    }

    public static class RhinoMath
    {
        public const double ZeroTolerance = 2.3283064365386963e-10;
        public const double UnsetValue = -1.23432101234321e+308;
    }

    public static class RhinoApp
    {
        /// <summary>
        /// Writes to the process console; RhinoCommon's RhinoApp.WriteLine writes to Rhino's
        /// command history instead.
        /// </summary>
        public static void WriteLine(string message)
        {
            Console.WriteLine(message);
        }

        /// <summary>Writes the macro to the console and returns true: the stand-in runs no Rhino command.</summary>
        public static bool RunScript(string script, bool echo)
        {
            Console.WriteLine(script);
            return true;
        }
    }

    public class RhinoDoc
    {
        private RhinoDoc()
        {
            Layers = new LayerTable();
            InstanceDefinitions = new InstanceDefinitionTable();
            Objects = new ObjectTable(this);
            Strings = new StringTable();
            Views = new ViewTable();
            Layers.Add(new Layer { Name = "Default" });
        }

        public static RhinoDoc ActiveDoc { get; set; }

        /// <summary>A new empty document holding one layer, "Default" at index 0 (the template is not read).</summary>
        public static RhinoDoc CreateHeadless(string file3dmTemplatePath) => new RhinoDoc();

        public LayerTable Layers { get; }
        public ObjectTable Objects { get; }
        public StringTable Strings { get; }
        public InstanceDefinitionTable InstanceDefinitions { get; }
        public ViewTable Views { get; }
        public double ModelAbsoluteTolerance { get; set; } = 0.001;
    }
}

namespace Rhino.DocObjects.Tables
{
    public class LayerTable : IEnumerable<Layer>
    {
        private readonly List<Layer> layers = new List<Layer>();

        internal LayerTable()
        {
        }

        /// <summary>Adds the layer and returns its index; -1 when a layer of that name exists.</summary>
        public int Add(Layer layer)
        {
            if (layer == null || FindName(layer.Name) != null)
            {
                return -1;
            }
            layer.Index = layers.Count;
            layers.Add(layer);
            return layer.Index;
        }

        public Layer FindName(string layerName) =>
            layers.FirstOrDefault(l => string.Equals(l.Name, layerName, StringComparison.OrdinalIgnoreCase));

        public Layer FindIndex(int index) => index >= 0 && index < layers.Count ? layers[index] : null;

        public IEnumerator<Layer> GetEnumerator() => layers.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>The document's objects; enumerating works on a snapshot, so deleting meanwhile is safe.</summary>
    public class ObjectTable : IEnumerable<RhinoObject>
    {
        private readonly RhinoDoc doc;
        private readonly List<RhinoObject> objects = new List<RhinoObject>();

        internal ObjectTable(RhinoDoc doc)
        {
            this.doc = doc;
        }

        public Guid AddCurve(Curve curve) => AddCurve(curve, null);

        public Guid AddCurve(Curve curve, ObjectAttributes attributes) => Add(new RhinoObject(curve?.Duplicate(), attributes));

        public Guid AddPoint(Point3d point) => AddPoint(point, null);

        public Guid AddPoint(Point3d point, ObjectAttributes attributes) => Add(new RhinoObject(new Point(point), attributes));

        public Guid AddText(TextEntity text) => Add(new TextObject((TextEntity)text?.Duplicate(), null));

        /// <summary>Places the block definition of that index by the transform; Guid.Empty if there is none.</summary>
        public Guid AddInstanceObject(int instanceDefinitionIndex, Transform instanceXform)
        {
            var definition = doc.InstanceDefinitions.FindIndex(instanceDefinitionIndex);
            return definition == null ? Guid.Empty : Add(new InstanceObject(definition, instanceXform));
        }

        /// <summary>
        /// quiet and ignoreModes are ignored here, and the object is removed from the list
        /// outright, so FindId no longer finds it. In RhinoCommon, ignoreModes lets locked or
        /// hidden objects be deleted, and this stub's objects have no locked or hidden state.
        /// </summary>
        public bool Delete(RhinoObject obj, bool quiet, bool ignoreModes) => obj != null && objects.Remove(obj);

        public int Delete(IEnumerable<Guid> objectIds, bool quiet) => objectIds.Count(id => Delete(FindId(id), quiet, true));

        public IEnumerable<RhinoObject> GetObjectList(ObjectType typeFilter) =>
            objects.Where(o => (o.ObjectType & typeFilter) != 0).ToList();

        /// <summary>The objects on the named layer; empty when there is no such layer.</summary>
        public RhinoObject[] FindByLayer(string layerName)
        {
            var layer = doc.Layers.FindName(layerName);
            return layer == null ? new RhinoObject[0] : objects.Where(o => o.Attributes.LayerIndex == layer.Index).ToArray();
        }

        public RhinoObject FindId(Guid id) => objects.FirstOrDefault(o => o.Id == id);

        /// <summary>Unselects every selected object and returns how many there were.</summary>
        public int UnselectAll(bool ignorePersistentSelections)
        {
            var selected = objects.Where(o => o.Selected).ToList();
            selected.ForEach(o => o.Selected = false);
            return selected.Count;
        }

        public IEnumerator<RhinoObject> GetEnumerator() => objects.ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private Guid Add(RhinoObject obj)
        {
            if (obj.Geometry == null)
            {
                return Guid.Empty;
            }
            objects.Add(obj);
            return obj.Id;
        }
    }

    public class StringTable
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        internal StringTable()
        {
        }

        /// <summary>Sets the value and returns the previous one (null if none).</summary>
        public string SetString(string key, string value)
        {
            var previous = GetValue(key);
            values[key] = value;
            return previous;
        }

        public string GetValue(string key) => values.TryGetValue(key, out var value) ? value : null;

        public void Delete(string key)
        {
            values.Remove(key);
        }
    }

    public class InstanceDefinitionTable
    {
        private readonly List<InstanceDefinition> definitions = new List<InstanceDefinition>();

        internal InstanceDefinitionTable()
        {
        }

        /// <summary>
        /// Adds a block definition of copies of the geometry, placed relative to basePoint; returns its index,
        /// or -1 when the name is taken.
        /// </summary>
        public int Add(string name, string description, Point3d basePoint, IEnumerable<GeometryBase> geometry)
        {
            if (string.IsNullOrEmpty(name) || Find(name) != null)
            {
                return -1;
            }
            var toOrigin = Transform.Translation(Point3d.Origin - basePoint);
            var copies = geometry.Where(g => g != null).Select(g =>
            {
                var copy = g.Duplicate();
                copy.Transform(toOrigin);
                return copy;
            }).ToList();
            var definition = new InstanceDefinition(name, definitions.Count, copies);
            definitions.Add(definition);
            return definition.Index;
        }

        public InstanceDefinition Find(string instanceDefinitionName) =>
            definitions.FirstOrDefault(d => string.Equals(d.Name, instanceDefinitionName, StringComparison.OrdinalIgnoreCase));

        internal InstanceDefinition FindIndex(int index) => index >= 0 && index < definitions.Count ? definitions[index] : null;
    }

    public class ViewTable
    {
        internal ViewTable()
        {
        }

        /// <summary>How often the views were redrawn (there is no screen to draw on).</summary>
        internal int RedrawCount { get; private set; }

        public void Redraw()
        {
            RedrawCount++;
        }
    }
}
