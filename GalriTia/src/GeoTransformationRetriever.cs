/*
 * Lists the names of predefined geographic transformations that link the geographic coordinate
 * system under a feature class to the one under a target spatial reference. The public entry casts
 * the feature class to IGeoDataset to read its spatial reference. The private overload reduces
 * both sides to a GCS factory code and walks every predefined transformation from a new
 * SpatialReferenceEnvironment, keeping those whose two endpoints match the codes in either
 * direction. Failures are logged, written to standard error and rethrown.
 */
using System;
using System.Collections.Generic;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using CommonServiceLocator;
using Utilities;

namespace GalriTia
{

    public class GeoTransformationRetriever
    {

        public static ICollection<string> GetTransformations(IFeatureClass featureClass, ISpatialReference targetSpatialReference)
        {
            try
            {
                return GetTransformations(((IGeoDataset)featureClass).SpatialReference, targetSpatialReference);
            }
            catch (Exception exception)
            {
                // The logger may be absent, so standard error is the fallback record of the
                // failure.
                var log = ServiceLocator.Current.GetInstance<ILogger>();
                if (log != null)
                    log.Error("Error getting geo-transformations", exception);
                Console.Error.WriteLine(exception.ToString());
                throw;
            }
        }

        private static ICollection<string> GetTransformations(ISpatialReference fromSR, ISpatialReference toSR)
        {
            // Used only for its sorted, unique keys, and the int values are ignored; Add throws
            // ArgumentException if two matching transformations share a name.
            var sortedList = new SortedList<string, int>();
            var inCode = GetGCSFactoryCode(fromSR);
            var outCode = GetGCSFactoryCode(toSR);
            var factory = Activator.CreateInstance(Type.GetTypeFromProgID("esriGeometry.SpatialReferenceEnvironment")) as ISpatialReferenceFactory2;
            ISet transformations = factory.CreatePredefinedGeographicTransformations();
            transformations.Reset();
            for (int index = 0; index < transformations.Count; index++)
            {
                ISpatialReference fromRef, toRef;
                var transformation = (IGeoTransformation)transformations.Next();
                transformation.GetSpatialReferences(out fromRef, out toRef);
                // Direction does not matter: a transformation defined from B to A is listed for a
                // request from A to B.
                if ((fromRef.FactoryCode == inCode && toRef.FactoryCode == outCode) || (fromRef.FactoryCode == outCode && toRef.FactoryCode == inCode))
                {
                    sortedList.Add(transformation.Name, 0);
                }
            }
            return sortedList.Keys;
        }

        private static int GetGCSFactoryCode(ISpatialReference sr)
        {
            // A projected system is compared by its underlying geographic system, so two
            // projections on the same datum give the same code.
            if (sr is IProjectedCoordinateSystem)
                return ((IProjectedCoordinateSystem)sr).GeographicCoordinateSystem.FactoryCode;
            if (sr is IGeographicCoordinateSystem)
            {
                return ((IGeographicCoordinateSystem)sr).FactoryCode;
            }
            throw new Exception("unsupported spatialref type");
        }
    }
}
