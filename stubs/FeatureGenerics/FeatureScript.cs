// Stand-in for the host's FeatureGenerics library: the base of a feature's script. It keeps a
// queue of read and write actions, runs them in order, and sends the memory-bank requests they
// make through the ICommunicationManager. A node that gives no reply, or refuses a command, is
// an error; the queue is then dropped.
using System;
using System.Collections.Generic;
using System.Data;
using CommLayer;
using CommLayerInterface;
using NetworkLayout;
using Utility.Types;

namespace FeatureGenerics.Scripts
{
    public abstract class FeatureScript
    {
        #region >> Fields
        private readonly ICommunicationManager _commManager;
        private readonly Queue<QueuedAction> _queue = new Queue<QueuedAction>();
        #endregion

        #region >> Constructors
        protected FeatureScript(ICommunicationManager commManager, object specialParametersObject)
        {
            _commManager = commManager;
        }
        #endregion

        #region >> Properties
        /// <summary>
        /// One table a feature item, filled by the replies of the reads.
        /// </summary>
        public Dictionary<string, DataTable> FeatureData { get; } = new Dictionary<string, DataTable>();
        #endregion

        #region >> Methods
        public DataTable GetData(string name)
        {
            return FeatureData[name];
        }

        public virtual List<ushort> UsedMemoryBanks()
        {
            return new List<ushort>();
        }

        /// <summary>
        /// Runs the queued actions in the order they were queued and gives the feature names of
        /// the reads that have finished. An action that fails drops the rest of the queue and
        /// its exception is passed on.
        /// </summary>
        public List<string> ExecuteQueue()
        {
            var finishedReads = new List<string>();
            try
            {
                while (_queue.Count > 0)
                {
                    var queuedAction = _queue.Dequeue();
                    queuedAction.Action();
                    if (queuedAction.Status == ReadWriteStatus.Read)
                    {
                        finishedReads.Add(queuedAction.FeatureName);
                    }
                }
            }
            finally
            {
                _queue.Clear();
            }
            return finishedReads;
        }

        protected void QueueAction(Action action, string featureName, ReadWriteStatus status, NetworkNode node)
        {
            _queue.Enqueue(new QueuedAction { Action = action, FeatureName = featureName, Status = status });
        }

        /// <summary>
        /// Hands the node's reply to responseHandler.
        /// </summary>
        protected void ReadMemoryBank(ushort bank, int length, int startAddress, Action<CommunicationMessage> responseHandler, NetworkNode node)
        {
            var reply = _commManager.ReadMemoryBank(node, bank, length, startAddress);
            if (reply == null)
            {
                throw new InvalidOperationException(string.Format("{0} gave no reply to reading memory bank {1}.", Describe(node), bank));
            }
            responseHandler(reply);
        }

        protected void UnlockMemoryBank(ushort bank, NetworkNode node)
        {
            Expect(_commManager.UnlockMemoryBank(node, bank), "unlocking", bank, node);
        }

        protected void WriteMemoryBank(ushort bank, int length, byte[] values, NetworkNode node)
        {
            Expect(_commManager.WriteMemoryBank(node, bank, length, values), "writing", bank, node);
        }

        protected void LockMemoryBank(ushort bank, NetworkNode node)
        {
            Expect(_commManager.LockMemoryBank(node, bank), "locking", bank, node);
        }

        private static void Expect(bool? reply, string command, ushort bank, NetworkNode node)
        {
            if (reply == null)
            {
                throw new InvalidOperationException(string.Format("{0} gave no reply to {1} memory bank {2}.", Describe(node), command, bank));
            }
            if (reply == false)
            {
                throw new InvalidOperationException(string.Format("{0} refused {1} memory bank {2}.", Describe(node), command, bank));
            }
        }

        private static string Describe(NetworkNode node)
        {
            return node == null ? "No node" : "The " + node;
        }
        #endregion

        private class QueuedAction
        {
            public Action Action { get; set; }
            public string FeatureName { get; set; }
            public ReadWriteStatus Status { get; set; }
        }
    }
}
