// Stand-in for Rhino's RhinoCommon SDK: 3dm files. The stand-in reads no OpenNURBS geometry,
// so a model read from an existing file holds no objects.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Rhino.Geometry;

namespace Rhino.FileIO
{
    public class File3dm
    {
        private File3dm()
        {
        }

        public File3dmObjectTable Objects { get; } = new File3dmObjectTable();

        /// <summary>Null when the file is missing; otherwise a model with no objects (no OpenNURBS reader here).</summary>
        public static File3dm Read(string path) => File.Exists(path) ? new File3dm() : null;
    }

    public class File3dmObjectTable : IEnumerable<File3dmObject>
    {
        private readonly List<File3dmObject> objects = new List<File3dmObject>();

        internal File3dmObjectTable()
        {
        }

        public IEnumerator<File3dmObject> GetEnumerator() => objects.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class File3dmObject
    {
        internal File3dmObject(GeometryBase geometry)
        {
            Geometry = geometry;
        }

        public GeometryBase Geometry { get; }
    }
}
