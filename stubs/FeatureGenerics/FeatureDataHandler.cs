// Stand-in for the host's FeatureGenerics library: the base of a feature's data handler, which
// reads the driver into TempModel, writes Model to the driver and, through IFileDataHandler,
// saves and loads Model. Failures are reported through ErrorMessageRaised, never thrown.
using System;
using System.Collections.Generic;
using System.Data;
using FeatureGenerics.Scripts;
using FeatureGenerics.ViewModel;
using NetworkLayout;

namespace FeatureGenerics.DataHandler
{
    public abstract class FeatureDataHandlerBase
    {
        #region >> Constructors
        protected FeatureDataHandlerBase(FeatureViewModel model, string featureId)
        {
            this.Model = model;
            this.FeatureId = featureId;
        }
        #endregion

        #region >> Events
        /// <summary>
        /// Message and detail of an error for the host to show.
        /// </summary>
        public event Action<string, string> ErrorMessageRaised;
        #endregion

        #region >> Properties
        public FeatureViewModel Model { get; }

        /// <summary>
        /// What a read fills; the host puts a clone of Model here before it reads.
        /// </summary>
        public FeatureViewModel TempModel { get; set; }

        public string FeatureId { get; }
        public FeatureScript Script { get; set; }
        public NetworkNode ReadNode { get; set; }
        public NetworkNode WriteNode { get; set; }
        #endregion

        #region >> Methods
        public abstract void ReadConfiguration();
        public abstract void WriteConfiguration();
        public abstract void HandleFeatureDataReceived(string featureName);

        /// <summary>
        /// Runs action, which queues the script's work, then the script's queue, and hands each
        /// read that finished to HandleFeatureDataReceived. A failure becomes an error message
        /// for this call alone.
        /// </summary>
        protected void ExecuteReadWriteFunction(Action action, string featureName)
        {
            try
            {
                action();
                foreach (var finishedRead in Script.ExecuteQueue())
                {
                    HandleFeatureDataReceived(finishedRead);
                }
            }
            catch (Exception exception)
            {
                InvokeErrorMessage(string.Format("{0}: {1} failed.", FeatureId, featureName), exception.Message);
            }
        }

        protected void InvokeErrorMessage(string message, string detail)
        {
            ErrorMessageRaised?.Invoke(message, detail);
        }
        #endregion
    }

    /// <summary>
    /// A data handler whose model the host can save to a file and load from one.
    /// </summary>
    public interface IFileDataHandler
    {
        bool IsDataValidForSaving();
        FeatureViewModel SetFeatureData(FeatureData data, bool allowLoadingEnabled, bool allowLoadingConfiguration);
        FeatureData GetFeatureData(bool allowSaving);
    }

    /// <summary>
    /// A feature's saved data: one table an item.
    /// </summary>
    public class FeatureData
    {
        public FeatureData(string featureId, int? featureIdExtension, int featureVersion)
        {
            this.FeatureId = featureId;
            this.FeatureIdExtension = featureIdExtension;
            this.FeatureVersion = featureVersion;
        }

        public string FeatureId { get; }
        public int? FeatureIdExtension { get; }
        public int FeatureVersion { get; }
        public Dictionary<string, FeatureItemData> ItemData { get; } = new Dictionary<string, FeatureItemData>();
    }

    public class FeatureItemData
    {
        public string ItemName { get; set; }
        public DataTable FeatureData { get; set; }
    }
}
