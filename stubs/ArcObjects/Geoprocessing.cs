// A stand-in for ArcMap and its ArcObjects libraries: geoprocessing results
// (ESRI.ArcGIS.Geoprocessing). Only what the add-in and its host need.
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;

namespace ESRI.ArcGIS.Geoprocessing
{
    public interface IGeoProcessorResult
    {
        object ReturnValue { get; }
        esriJobStatus Status { get; }
        IGPValue GetInput(int Index);
        IGPValue GetOutput(int Index);
        int InputCount { get; }
        int OutputCount { get; }
        int MessageCount { get; }
        string GetMessage(int Index);
        string GetMessages(int severity);
        int GetSeverity(int Index);
        int GetReturnCode(int Index);
        int MaxSeverity { get; }
        void Cancel();
        IGPMessages GetResultMessages();
        string ResultID { get; }
        string GetMapImageURL(ILongArray pParamIndexes, int Height, int Width, int resolution);
    }

    public interface IGPTool
    {
        string Name { get; }
    }

    /// <summary>
    /// The run of a tool that a result comes from.
    /// </summary>
    public interface IGPToolProcess
    {
        IGPTool Tool { get; }
    }

    public interface IGeoProcessorResult2 : IGeoProcessorResult
    {
        IGPToolProcess Process { get; }
    }
}
