/*
 * Static helpers that read and change a Rhino document: locking layers, deleting objects,
 * importing files and pictures and exporting blocks through command-line scripts, clearing the
 * HouseGAN document strings, and querying objects by layer and geometry type. Most members act on
 * RhinoDoc.ActiveDoc, while some take a RhinoDoc argument instead. Several queries are lazy
 * iterators, so their work, including adding curves to the document, happens only when the caller
 * enumerates them. SelectSegmentsCurve shares the static _segmentGuids list with SegmentFilter,
 * and the list must be filled before the GetObject prompt runs.
 */
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using System;
using System.Collections.Generic;
using System.Linq;
using Utils;

namespace RhinoUtils
{

    public static class DocUtils
    {
        #region Layer management
        /// <summary>
        /// Clears the lock on every layer of the active document, so later deletions can reach
        /// objects on any layer.
        /// </summary>
        public static void UnlockAllLayers()
        {
            foreach ( var layer in RhinoDoc.ActiveDoc.Layers)
            {
                layer.IsLocked = false;
            }
        }

        public static void LockLayer(string layerName)
        {
            SetLayerLockProperty(layerName, true);
        }

        public static void UnLockLayer(string layerName)
        {
            SetLayerLockProperty(layerName, false);
        }

        /// <summary>
        /// When no layer has the given name, FindName yields null and the method returns without
        /// doing anything.
        /// </summary>
        private static void SetLayerLockProperty(string layerName, bool _lock)
        {
            var layer = RhinoDoc.ActiveDoc.Layers.FindName(layerName);
            if (layer == null)
                return;
            layer.IsLocked = _lock;
        }
        #endregion
        #region Clearing
        /// <summary>
        /// Unlocks all layers first, then deletes each object with quiet and ignoreModes set; it
        /// always returns true, so Clear never stops at this step.
        /// </summary>
        public static bool DeleteAllObjects()
        {
            UnlockAllLayers();
            foreach ( var rhObject in RhinoDoc.ActiveDoc.Objects )
            {
                RhinoDoc.ActiveDoc.Objects.Delete(rhObject, true, true);
            }
            return true;
        }
        #endregion
        #region Filereading
        public static bool ImportFile(string file)
        {
            string filePath = CleanifyPath(file);
            // The dash form runs Import without its dialog, the quotes keep paths with spaces as
            // one argument, and the two _Enter tokens answer the remaining prompts.
            return RhinoApp.RunScript("-_Import \"" + filePath + "\" _Enter _Enter", true);
        }

        public static void ImportPicture(string file)
        {
            string filePath = CleanifyPath(file);
            // Uses the same quoting as ImportFile; the numbers after the path are fixed answers to
            // the Picture command's prompts.
            RhinoApp.RunScript("-_Picture \"" + filePath + "\" 0 20 _Enter 40 560 _Enter", true);
        }

        #endregion
        #region docstring
        /// <summary>
        /// Clear all relevant strings for HouseGAN
        /// </summary>
        public static bool ClearDocString()
        {
            // Removes only these three keys; any other document strings stay.
            var table = RhinoDoc.ActiveDoc.Strings;
            table.Delete("Firm");
            table.Delete("Train");
            table.Delete("Fit");
            return true;
        }
        #endregion
        #region Clearall
        /// <summary>
        /// Deletes objects, then the document strings, stopping at the first step that reports
        /// false.
        /// </summary>
        public static bool Clear()
        {
            if (!DeleteAllObjects())
                return false;
            if (!ClearDocString())
                return false;
            return true;
        }
        #endregion

        /// <summary>
        /// Pairs each curve object's geometry with its id, yielded lazily as the caller enumerates.
        /// </summary>
        public static IEnumerable<Tuple<Curve, Guid>> GetCurvesDoc(RhinoDoc doc)
        {
            var curveObjects = doc.Objects.GetObjectList(ObjectType.Curve);
            foreach ( var curveObject in curveObjects)
            {
                var curve = curveObject.Geometry as Curve;
                yield return Tuple.Create(curve, curveObject.Id);
            }
        }

        /// <summary>
        /// Lazy iterator: no curve is added until the result is enumerated, and each new
        /// enumeration adds the curves again, so callers such as SelectSegmentsCurve force it
        /// exactly once with ToList.
        /// </summary>
        public static IEnumerable<Guid> BakeCurves(RhinoDoc doc, IEnumerable<Curve> curves)
        {
            foreach ( var curve in curves )
            {
                var id = doc.Objects.AddCurve(curve);
                yield return id;
            }
        }

        /// <summary>
        /// Copies each point object's location into a new Point3d.
        /// </summary>
        public static IEnumerable<Point3d> GetPointsDoc(RhinoDoc doc)
        {
            var points = doc.Objects.GetObjectList(ObjectType.Point);
            foreach ( var point in points)
            {
                var pointGeom = point.Geometry as Rhino.Geometry.Point;
                yield return new Point3d(pointGeom.Location);
            }
        }
        /// <summary>
        /// Ids of the temporary segment objects baked by SelectSegmentsCurve, kept in the same
        /// order as its segments array; SegmentFilter reads it while the prompt is open.
        /// </summary>
        static IList<Guid> _segmentGuids = null;
        /// <summary>
        /// Custom geometry filter for the GetObject prompt: only objects whose id is in
        /// _segmentGuids can be picked.
        /// </summary>
        private static bool SegmentFilter(RhinoObject rhObject, GeometryBase geometry, ComponentIndex componentIndex)
        {
            var id = rhObject.Id;
            return _segmentGuids.Contains(id);
        }
        /// <summary>
        /// Bakes the curve's segments as temporary objects, lets the user pick some of them,
        /// removes the temporary objects and returns the picked segments; a cancelled prompt gives
        /// an empty list.
        /// </summary>
        public static IEnumerable<Curve> SelectSegmentsCurve(RhinoDoc doc, Curve curve, string prompt)
        {
            var segments = curve.DuplicateSegments();
            // ToList runs BakeCurves now, so the segment objects exist and their ids fill
            // _segmentGuids before the filter is used.
            _segmentGuids = BakeCurves(doc, segments).ToList();
            GetObject getCurve = new GetObject();
            getCurve.SetCommandPrompt(prompt);
            // Preselection is disabled so objects already selected do not count as picks.
            getCurve.DisablePreSelect();
            getCurve.SetCustomGeometryFilter(SegmentFilter);

            var result = new List<Curve>();
            // Accepts from one up to all segments.
            GetResult res = getCurve.GetMultiple(1, segments.Length);
            // The temporary objects are deleted before the result is checked, so they do not
            // remain after a cancel.
            RhinoDoc.ActiveDoc.Objects.Delete(_segmentGuids, true);
            if (getCurve.CommandResult() != Result.Success)
                return result;
            if ( res == GetResult.Object)
            {
                foreach(var objRef in getCurve.Objects())
                {
                    // Because _segmentGuids and segments share order, the index of a picked id
                    // gives its segment; the returned curves are the in-memory duplicates, not
                    // document objects.
                    result.Add(segments[_segmentGuids.IndexOf(objRef.ObjectId)]);
                }
            }
            RhinoDoc.ActiveDoc.Objects.UnselectAll(true);
            RhinoDoc.ActiveDoc.Views.Redraw();
            return result;
        }

        private static void RemoveObjectsLayer(RhinoDoc doc, string layerName)
        {
            // Deletes each object on the layer with ignoreModes set; Select(o => o) passes the
            // objects through unchanged.
            foreach (RhinoObject objLayer in doc.Objects.FindByLayer(layerName).Select(o => o))
            {
                doc.Objects.Delete(objLayer, true, true);
            }
        }

        public static void RemoveObjectsLayers(RhinoDoc doc, IEnumerable<string> layerNames)
        {
            foreach (var n in layerNames)
            {
                RemoveObjectsLayer(doc, n);
            }
        }

        /// <summary>
        /// The layer must exist: otherwise FindName yields null and reading Index throws a
        /// NullReferenceException, so LayerExist can be checked first.
        /// </summary>
        public static int FindLayerIndex(RhinoDoc doc, string v)
        {
            return doc.Layers.FindName(v).Index;
        }

        public static bool ExportBlock(string blockName, string path)
        {
            // CleanifyPath escapes quotes before WrapInQuotes, and the script runs with echo off.
            string filePath = CleanifyPath(path).WrapInQuotes();
            string name = blockName.WrapInQuotes();
            return RhinoApp.RunScript("-_BlockManager _Export " + name + " " + filePath + " _Enter", false);
        }

        /// <summary>
        /// Returns an empty string for null, empty or whitespace input; otherwise each double quote
        /// gets a backslash so it cannot close the quoted script argument, e.g. a"b becomes a\"b.
        /// </summary>
        private static string CleanifyPath(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
                return string.Empty;
            return path.Replace("\"", "\\\"");
        }

        
        /// <summary>
        /// Returns an empty string when no object has the id, otherwise the name of the layer at
        /// the object's layer index.
        /// </summary>
        public static string LayerNameObject(Guid objectId)
        {
            var rhObj = RhinoDoc.ActiveDoc.Objects.FindId(objectId);
            if (rhObj == null)
                return "";
            var layerId = rhObj.Attributes.LayerIndex;
            var name = RhinoDoc.ActiveDoc.Layers.FindIndex(layerId).Name; 
            
            return name;
        }


        /// <summary>
        /// Objects are filtered on their runtime geometry type before the cast, so the cast to T
        /// cannot fail.
        /// </summary>
        public static IEnumerable<T> GetGeometryByLayer<T>(string layerName) where T : GeometryBase
        {
            return GetRhinoObjectsLayerByGeometryType<T>(layerName).Select(line => (T)line.Geometry);
        }

        public static IEnumerable<RhinoObject> GetRhinoObjectsLayerByGeometryType<T>(string layerName) where T : GeometryBase
        {
            return RhinoDoc.ActiveDoc.Objects.FindByLayer(layerName).Where(line => line.Geometry is T);
        }

        public static IEnumerable<RhinoObject> GetRhinoObjectsLayerByGeometryTypes<T1,T2>(string layerName) where T1 : GeometryBase where T2 : GeometryBase
        {
            return RhinoDoc.ActiveDoc.Objects.FindByLayer(layerName).Where(line => line.Geometry is T1 || line.Geometry is T2);
        }

        public static IEnumerable<RhinoObject> GetRhinoObjectsLayerByObjectType(string layerName, ObjectType objectType)
        {
            return RhinoDoc.ActiveDoc.Objects.FindByLayer(layerName).Where(line => line.ObjectType == objectType);
        }

        /// <summary>
        /// The cast throws InvalidCastException if an object of the given ObjectType is not a T, so
        /// the two arguments must agree.
        /// </summary>
        public static IEnumerable<T> GetSpecificRhinoObjectsByLayer<T>(string layerName, ObjectType objectType) where T : RhinoObject
        {
            return GetRhinoObjectsLayerByObjectType(layerName, objectType).Select(obj => (T)obj);
        }

        public static bool LayerExist(RhinoDoc doc, string layerName)
        {
            return doc.Layers.FindName(layerName) != null;
        }

        public static bool LayersExist(RhinoDoc doc, IEnumerable<string> layerNames)
        {
            // True for an empty sequence; All stops at the first missing layer.
            return layerNames.All(layerName => LayerExist(doc, layerName));
        }

        /// <summary>
        /// Same precondition as FindLayerIndex: the named layer must exist.
        /// </summary>
        public static ObjectAttributes AttributesFromLayer(RhinoDoc doc, string layerName)
        {
            return new ObjectAttributes()
            {
                LayerIndex = FindLayerIndex(doc, layerName)
            };
        }

        /// <summary>
        /// Returns nullValue when GetValue yields null for the key.
        /// </summary>
        public static string TryReadDocStringValue(StringTable table, string key, string nullValue)
        {
            return table.GetValue(key) ?? nullValue;
        }
    }
}
