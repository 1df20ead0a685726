// A stand-in for ArcMap and its ArcObjects libraries: coordinate systems and geographic
// transformations (ESRI.ArcGIS.Geometry). Only what the add-in and its host need; it knows a few
// real coordinate systems and transformations by their names and factory codes.
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ESRI.ArcGIS.esriSystem;

namespace ESRI.ArcGIS.Geometry
{
    public enum esriSRGeographicCSType
    {
        esriSRGeoCS_NAD1927 = 4267,
        esriSRGeoCS_NAD1983 = 4269,
        esriSRGeoCS_WGS1984 = 4326
    }

    public interface ISpatialReference
    {
        string Name { get; }
        int FactoryCode { get; }
    }

    public interface IGeographicCoordinateSystem : ISpatialReference
    {
    }

    public interface IProjectedCoordinateSystem : ISpatialReference
    {
        IGeographicCoordinateSystem GeographicCoordinateSystem { get; }
    }

    public interface IUnknownCoordinateSystem : ISpatialReference
    {
    }

    [Serializable]
    public class GeographicCoordinateSystemClass : IGeographicCoordinateSystem
    {
        public GeographicCoordinateSystemClass(string name, int factoryCode)
        {
            Name = name;
            FactoryCode = factoryCode;
        }

        public string Name { get; private set; }
        public int FactoryCode { get; private set; }
    }

    [Serializable]
    public class ProjectedCoordinateSystemClass : IProjectedCoordinateSystem
    {
        public ProjectedCoordinateSystemClass(string name, int factoryCode, IGeographicCoordinateSystem geographicCoordinateSystem)
        {
            Name = name;
            FactoryCode = factoryCode;
            GeographicCoordinateSystem = geographicCoordinateSystem;
        }

        public string Name { get; private set; }
        public int FactoryCode { get; private set; }
        public IGeographicCoordinateSystem GeographicCoordinateSystem { get; private set; }
    }

    [Serializable]
    public class UnknownCoordinateSystemClass : IUnknownCoordinateSystem
    {
        public string Name => "Unknown";

        public int FactoryCode => 0;
    }

    public interface IGeoTransformation
    {
        string Name { get; }
        void GetSpatialReferences(out ISpatialReference fromSpatialReference, out ISpatialReference toSpatialReference);
    }

    public interface ISpatialReferenceFactory
    {
        IGeographicCoordinateSystem CreateGeographicCoordinateSystem(int gcsType);
        ISpatialReference CreateESRISpatialReferenceFromPRJFile(string prjFile);
    }

    public interface ISpatialReferenceFactory2 : ISpatialReferenceFactory
    {
        ISet CreatePredefinedGeographicTransformations();
    }

    /// <summary>
    /// Creates the geographic coordinate systems it knows by factory code, reads coordinate systems
    /// from .prj files (WKT; a name it knows gives the factory code, else 0) and lists its
    /// predefined geographic transformations.
    /// </summary>
    public class SpatialReferenceEnvironment : ISpatialReferenceFactory2
    {
        // Factory code, name, and the name WKT of other makers gives the system.
        private static readonly Tuple<int, string, string>[] GeographicSystems =
        {
            Tuple.Create(4326, "GCS_WGS_1984", "WGS 84"),
            Tuple.Create(4322, "GCS_WGS_1972", "WGS 72"),
            Tuple.Create(4269, "GCS_North_American_1983", "NAD83"),
            Tuple.Create(4267, "GCS_North_American_1927", "NAD27"),
            Tuple.Create(4258, "GCS_ETRS_1989", "ETRS89"),
            Tuple.Create(4230, "GCS_European_1950", "ED50"),
            Tuple.Create(4277, "GCS_OSGB_1936", "OSGB 1936"),
            Tuple.Create(4283, "GCS_GDA_1994", "GDA94")
        };

        // Name, from and to geographic system.
        private static readonly Tuple<string, int, int>[] Transformations =
        {
            Tuple.Create("NAD_1927_To_WGS_1984_1", 4267, 4326),
            Tuple.Create("NAD_1927_To_WGS_1984_4", 4267, 4326),
            Tuple.Create("NAD_1983_To_WGS_1984_1", 4269, 4326),
            Tuple.Create("NAD_1983_To_WGS_1984_5", 4269, 4326),
            Tuple.Create("NAD_1927_To_NAD_1983_NADCON", 4267, 4269),
            Tuple.Create("ETRS_1989_To_WGS_1984", 4258, 4326),
            Tuple.Create("ED_1950_To_WGS_1984_1", 4230, 4326),
            Tuple.Create("OSGB_1936_To_WGS_1984_Petroleum", 4277, 4326)
        };

        /// <summary>
        /// Only the eight codes in GeographicSystems are known here, and any other throws
        /// ArgumentException, unlike ArcObjects, which creates any of its predefined geographic
        /// systems.
        /// </summary>
        public IGeographicCoordinateSystem CreateGeographicCoordinateSystem(int gcsType)
        {
            var system = GeographicSystems.FirstOrDefault(x => x.Item1 == gcsType);
            if (system == null)
                throw new ArgumentException("Unknown geographic coordinate system: " + gcsType, "gcsType");
            return new GeographicCoordinateSystemClass(system.Item2, system.Item1);
        }

        /// <summary>
        /// Reads a PROJCS or GEOGCS from the file; anything else gives an unknown coordinate system.
        /// </summary>
        public ISpatialReference CreateESRISpatialReferenceFromPRJFile(string prjFile)
        {
            // Only the outer name, the inner GEOGCS name and an EPSG AUTHORITY that closes the
            // text are read, and datum, projection parameters and units are ignored, unlike
            // ArcObjects, which builds the whole spatial reference from the WKT. Without such an
            // authority a projected system gets its code from its name, so NAD_1983_UTM_Zone_12N
            // gives 26900 + 12 = 26912.
            var wkt = File.ReadAllText(prjFile);
            var outer = Regex.Match(wkt, @"^\s*(PROJCS|GEOGCS)\[\s*[""']([^""']*)[""']");
            if (!outer.Success)
                return new UnknownCoordinateSystemClass();

            var authority = Regex.Match(wkt, @"AUTHORITY\[\s*[""']EPSG[""']\s*,\s*[""']?(\d+)[""']?\s*\]\s*\]\s*$");
            var code = authority.Success ? int.Parse(authority.Groups[1].Value) : 0;
            var name = outer.Groups[2].Value;
            if (outer.Groups[1].Value == "GEOGCS")
                return Geographic(name, code);

            var inner = Regex.Match(wkt, @"GEOGCS\[\s*[""']([^""']*)[""']");
            var geographic = Geographic(inner.Success ? inner.Groups[1].Value : string.Empty, 0);
            return new ProjectedCoordinateSystemClass(name, code != 0 ? code : ProjectedCode(name), geographic);
        }

        /// <summary>
        /// Each transformation gives its from and to geographic systems.
        /// </summary>
        public ISet CreatePredefinedGeographicTransformations()
        {
            // Only the eight entries of Transformations are returned, unlike ArcObjects, which
            // returns all of its predefined geographic transformations.
            var set = new SetClass();
            foreach (var transformation in Transformations)
            {
                set.Add(new GeoTransformation(transformation.Item1, CreateGeographicCoordinateSystem(transformation.Item2),
                    CreateGeographicCoordinateSystem(transformation.Item3)));
            }
            return set;
        }

        private static IGeographicCoordinateSystem Geographic(string name, int code)
        {
            var system = GeographicSystems.FirstOrDefault(x => x.Item2 == name || x.Item3 == name || x.Item1 == code);
            return system == null ? new GeographicCoordinateSystemClass(name, code) : new GeographicCoordinateSystemClass(system.Item2, system.Item1);
        }

        /// <summary>
        /// The factory code of a UTM zone on WGS 1984, NAD 1983, NAD 1927 or ETRS 1989, or of Web
        /// Mercator; 0 for any other name.
        /// </summary>
        private static int ProjectedCode(string name)
        {
            if (name == "WGS_1984_Web_Mercator_Auxiliary_Sphere")
                return 3857;
            var utm = Regex.Match(name, @"^(WGS_1984|NAD_1983|NAD_1927|ETRS_1989)_UTM_Zone_(\d+)([NS])$");
            if (!utm.Success)
                return 0;
            var zone = int.Parse(utm.Groups[2].Value);
            switch (utm.Groups[1].Value + utm.Groups[3].Value)
            {
                case "WGS_1984N": return 32600 + zone;
                case "WGS_1984S": return 32700 + zone;
                case "NAD_1983N": return 26900 + zone;
                case "NAD_1927N": return 26700 + zone;
                case "ETRS_1989N": return 25800 + zone;
                default: return 0;
            }
        }

        private class GeoTransformation : IGeoTransformation
        {
            private readonly ISpatialReference _from;
            private readonly ISpatialReference _to;

            public GeoTransformation(string name, ISpatialReference from, ISpatialReference to)
            {
                Name = name;
                _from = from;
                _to = to;
            }

            public string Name { get; private set; }

            public void GetSpatialReferences(out ISpatialReference fromSpatialReference, out ISpatialReference toSpatialReference)
            {
                fromSpatialReference = _from;
                toSpatialReference = _to;
            }
        }
    }
}
