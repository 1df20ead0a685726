/*
 * Implements IGeoProcessorResult as an in-memory holder of a status, a message collection and
 * ordered lists of input and output values. The copy constructor snapshots another result by
 * reading its status and messages and every input and output by index. The parameterless
 * constructor, together with AddErrorMessage, builds a failed result from scratch. Only Status,
 * GetResultMessages, the input and output accessors and their counts work; every other member
 * throws NotSupportedException, so consumers must stay within those.
 */
using System;
using System.Collections.Generic;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.esriSystem;

namespace GalriTia.Publish
{
    public class GeoprocessResult : IGeoProcessorResult
    {
        #region Properties

        /// <summary>
        /// Starts as an empty collection for results built from scratch. The copy constructor
        /// replaces it with whatever the other result's GetResultMessages returns.
        /// </summary>
        private readonly IGPMessages _gpMessages = new GPMessages();
        private readonly List<IGPValue> _outputList = new List<IGPValue>();
        private readonly List<IGPValue> _inputList = new List<IGPValue>();

        #endregion Properties

        #region Constructors

        public GeoprocessResult()
        {
        }
        /// <summary>
        /// Copies values index by index, so GetInput(i) and GetOutput(i) return values in the same
        /// positions as on the source result.
        /// </summary>
        public GeoprocessResult(IGeoProcessorResult other)
        {
            Status = other.Status;
            _gpMessages = other.GetResultMessages();
            for (int i = 0; i < other.OutputCount; i++)
            {
                _outputList.Add(other.GetOutput(i));
            }
            for (int i = 0; i < other.InputCount; i++)
            {
                _inputList.Add(other.GetInput(i));
            }
        }

        #endregion Constructors

        #region Public Methods

        public esriJobStatus Status { get; set; }

        public IGPMessages GetResultMessages()
        {
            return _gpMessages;
        }

        /// <summary>
        /// Adds an error-type message with ErrorCode -1. Geoprocess uses this when a tool could not
        /// be launched and no real tool result exists.
        /// </summary>
        public void AddErrorMessage(String description)
        {
            var msg = new GPMessage
            {
                Description = description,
                Type = esriGPMessageType.esriGPMessageTypeError,
                ErrorCode = -1
            };
            _gpMessages.Add(msg);
        }

        /// <summary>
        /// The index is not range-checked here; an out-of-range index throws
        /// ArgumentOutOfRangeException from List&lt;T&gt;.
        /// </summary>
        public IGPValue GetOutput(int Index)
        {
            return _outputList[Index];
        }

        public int OutputCount
        {
            get { return _outputList.Count; }
        }

        public IGPValue GetInput(int Index)
        {
            return _inputList[Index];
        }

        public int InputCount
        {
            get { return _inputList.Count; }
        }

        /// <summary>
        /// This member and every one below it throws NotSupportedException.
        /// </summary>
        public string GetMessage(int Index)
        {
            throw new NotSupportedException();
        }

        public string GetMessages(int severity)
        {
            throw new NotSupportedException();
        }

        public int GetSeverity(int Index)
        {
            throw new NotSupportedException();
        }

        public int GetReturnCode(int Index)
        {
            throw new NotSupportedException();
        }

        public void Cancel()
        {
            throw new NotSupportedException();
        }

        public string GetMapImageURL(ILongArray pParamIndexes, int Height, int Width, int resolution)
        {
            throw new NotSupportedException();
        }

        public object ReturnValue
        {
            get { throw new NotSupportedException(); }
        }

        public string ResultID
        {
            get { throw new NotSupportedException(); }
        }

        public int MessageCount
        {
            get { throw new NotSupportedException(); }
        }

        public int MaxSeverity
        {
            get { throw new NotSupportedException(); }
        }

        #endregion Public Methods
    }
}
