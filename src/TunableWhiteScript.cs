/*
 * Keeps a node's tunable-white settings as DataTables in FeatureData and schedules their reading
 * and writing through QueueAction. The constructor registers one table per setting. Reads empty
 * the affected tables before queuing, so only rows from the new read remain. The settings travel
 * in two groups: Values covers every table except TcOffset, and TcOffsetValues covers the offset
 * alone. Subclasses supply the callbacks that QueueAction is given and the parsing of incoming
 * messages, so they decide how received data fills the tables.
 */
using CommLayer;
using CommLayerInterface;
using FeatureGenerics.Scripts;
using NetworkLayout;
using System.Data;
using static Utility.FeatureSet;
using Utility.Types;

abstract class TunableWhiteScript : FeatureScript
{
    protected TunableWhiteScript(ICommunicationManager commManager)
        : base(commManager, null)
    {
        // Each table is named after the FeatureData key it is stored under, and its column uses
        // that same constant. The indexer lookups in the read methods depend on these matching
        // keys.
        DataTable ConfigurationMethods = new DataTable(TunableWhite.ConfigurationMethod);
        ConfigurationMethods.Columns.Add(TunableWhite.ConfigurationMethod, typeof(byte));
        FeatureData.Add(TunableWhite.ConfigurationMethod, ConfigurationMethods);

        // DutyCycles is the only table with two columns: a byte duty cycle paired with a ushort
        // calibration value in the same row.
        DataTable DutyCycles = new DataTable(TunableWhite.DutyCycles);
        DutyCycles.Columns.Add(TunableWhite.DutyCycle, typeof(byte));
        DutyCycles.Columns.Add(TunableWhite.IsCalibrated, typeof(ushort));
        FeatureData.Add(TunableWhite.DutyCycles, DutyCycles);

        // The warm-channel and cool-channel tables from here on mirror each other. Each holds one
        // ushort column.
        DataTable WarmY = new DataTable(TunableWhite.WarmY);
        WarmY.Columns.Add(TunableWhite.WarmY, typeof(ushort));
        FeatureData.Add(TunableWhite.WarmY, WarmY);

        DataTable WarmX = new DataTable(TunableWhite.WarmX);
        WarmX.Columns.Add(TunableWhite.WarmX, typeof(ushort));
        FeatureData.Add(TunableWhite.WarmX, WarmX);

        DataTable WarmAOC = new DataTable(TunableWhite.WarmAOC);
        WarmAOC.Columns.Add(TunableWhite.WarmAOC, typeof(ushort));
        FeatureData.Add(TunableWhite.WarmAOC, WarmAOC);

        DataTable WarmRatedLm = new DataTable(TunableWhite.WarmRatedLm);
        WarmRatedLm.Columns.Add(TunableWhite.WarmRatedLm, typeof(ushort));
        FeatureData.Add(TunableWhite.WarmRatedLm, WarmRatedLm);

        DataTable WarmRatedCurrent = new DataTable(TunableWhite.WarmRatedCurrent);
        WarmRatedCurrent.Columns.Add(TunableWhite.WarmRatedCurrent, typeof(ushort));
        FeatureData.Add(TunableWhite.WarmRatedCurrent, WarmRatedCurrent);

        DataTable TcWarmest = new DataTable(TunableWhite.TcWarmest);
        TcWarmest.Columns.Add(TunableWhite.TcWarmest, typeof(ushort));
        FeatureData.Add(TunableWhite.TcWarmest, TcWarmest);

        DataTable TcPhysicalWarmest = new DataTable(TunableWhite.TcPhysicalWarmest);
        TcPhysicalWarmest.Columns.Add(TunableWhite.TcPhysicalWarmest, typeof(ushort));
        FeatureData.Add(TunableWhite.TcPhysicalWarmest, TcPhysicalWarmest);

        DataTable CoolY = new DataTable(TunableWhite.CoolY);
        CoolY.Columns.Add(TunableWhite.CoolY, typeof(ushort));
        FeatureData.Add(TunableWhite.CoolY, CoolY);

        DataTable CoolX = new DataTable(TunableWhite.CoolX);
        CoolX.Columns.Add(TunableWhite.CoolX, typeof(ushort));
        FeatureData.Add(TunableWhite.CoolX, CoolX);

        DataTable CoolAOC = new DataTable(TunableWhite.CoolAOC);
        CoolAOC.Columns.Add(TunableWhite.CoolAOC, typeof(ushort));
        FeatureData.Add(TunableWhite.CoolAOC, CoolAOC);

        DataTable CoolRatedLm = new DataTable(TunableWhite.CoolRatedLm);
        CoolRatedLm.Columns.Add(TunableWhite.CoolRatedLm, typeof(ushort));
        FeatureData.Add(TunableWhite.CoolRatedLm, CoolRatedLm);

        DataTable CoolRatedCurrent = new DataTable(TunableWhite.CoolRatedCurrent);
        CoolRatedCurrent.Columns.Add(TunableWhite.CoolRatedCurrent, typeof(ushort));
        FeatureData.Add(TunableWhite.CoolRatedCurrent, CoolRatedCurrent);

        DataTable TcCoolest = new DataTable(TunableWhite.TcCoolest);
        TcCoolest.Columns.Add(TunableWhite.TcCoolest, typeof(ushort));
        FeatureData.Add(TunableWhite.TcCoolest, TcCoolest);

        DataTable TcPhysicalCoolest = new DataTable(TunableWhite.TcPhysicalCoolest);
        TcPhysicalCoolest.Columns.Add(TunableWhite.TcPhysicalCoolest, typeof(ushort));
        FeatureData.Add(TunableWhite.TcPhysicalCoolest, TcPhysicalCoolest);

        // TcOffset is the only signed column. It is excluded from the general reset so that it is
        // read and written only through its own methods.
        DataTable TcOffset = new DataTable(TunableWhite.TcOffset);
        TcOffset.Columns.Add(TunableWhite.TcOffset, typeof(short));
        FeatureData.Add(TunableWhite.TcOffset, TcOffset);

        // LightOutputOverTc is stored as a byte, unlike the ushort colour-temperature tables
        // around it.
        DataTable LightOutputOverTc = new DataTable(TunableWhite.LightOutputOverTc);
        LightOutputOverTc.Columns.Add(TunableWhite.LightOutputOverTc, typeof(byte));
        FeatureData.Add(TunableWhite.LightOutputOverTc, LightOutputOverTc);

        DataTable PowerOnTc = new DataTable(TunableWhite.PowerOnTc);
        PowerOnTc.Columns.Add(TunableWhite.PowerOnTc, typeof(ushort));
        FeatureData.Add(TunableWhite.PowerOnTc, PowerOnTc);

        DataTable SystemFailureTc = new DataTable(TunableWhite.SystemFailureTc);
        SystemFailureTc.Columns.Add(TunableWhite.SystemFailureTc, typeof(ushort));
        FeatureData.Add(TunableWhite.SystemFailureTc, SystemFailureTc);
    }

    /// <summary>
    /// Clears every table except TcOffset, then queues a read of the Values group. An offset
    /// already read therefore survives a general refresh. If a table were skipped here, the rows
    /// from the previous read would remain beside the new ones.
    /// </summary>
    internal void ResetAndReadValues(NetworkNode node)
    {
        FeatureData[TunableWhite.ConfigurationMethod].Clear();
        FeatureData[TunableWhite.DutyCycles].Clear();

        FeatureData[TunableWhite.WarmX].Clear();
        FeatureData[TunableWhite.WarmY].Clear();
        FeatureData[TunableWhite.WarmAOC].Clear();
        FeatureData[TunableWhite.WarmRatedLm].Clear();
        FeatureData[TunableWhite.WarmRatedCurrent].Clear();

        FeatureData[TunableWhite.CoolX].Clear();
        FeatureData[TunableWhite.CoolY].Clear();
        FeatureData[TunableWhite.CoolAOC].Clear();
        FeatureData[TunableWhite.CoolRatedLm].Clear();
        FeatureData[TunableWhite.CoolRatedCurrent].Clear();

        FeatureData[TunableWhite.TcCoolest].Clear();
        FeatureData[TunableWhite.TcWarmest].Clear();
        FeatureData[TunableWhite.TcPhysicalCoolest].Clear();
        FeatureData[TunableWhite.TcPhysicalWarmest].Clear();
        FeatureData[TunableWhite.PowerOnTc].Clear();
        FeatureData[TunableWhite.SystemFailureTc].Clear();

        FeatureData[TunableWhite.LightOutputOverTc].Clear();

        // The lambda captures node, so OnValuesRead receives the same node that was passed here
        // whenever QueueAction invokes it.
        QueueAction(() => OnValuesRead(node), TunableWhite.Values, ReadWriteStatus.Read, node);
    }

    /// <summary>
    /// Refreshes only the offset. It empties that table and queues a read of the TcOffsetValues
    /// group, leaving all other tables untouched.
    /// </summary>
    internal void ReadTcOffset(NetworkNode node)
    {
        FeatureData[TunableWhite.TcOffset].Clear();
        QueueAction(() => OnTcOffsetRead(node), TunableWhite.TcOffsetValues, ReadWriteStatus.Read, node);
    }

    protected abstract void OnValuesRead(NetworkNode node);
    protected abstract void OnTcOffsetRead(NetworkNode node);

    /// <summary>
    /// Nothing is cleared on a write. The values array is captured by reference in the lambda, so
    /// changes made to it before the callback runs are visible to OnValuesWritten.
    /// </summary>
    internal void WriteValues(byte[] values, NetworkNode node)
    {
        QueueAction(() => OnValuesWritten(values, node), TunableWhite.Values, ReadWriteStatus.Write, node);
    }

    protected abstract void OnValuesWritten(byte[] values, NetworkNode node);

    /// <summary>
    /// Same pattern as WriteValues, aimed at the TcOffsetValues group, with OnTcOffsetWritten as
    /// the callback.
    /// </summary>
    internal void WriteTcOffset(byte[] values, NetworkNode node)
    {
        QueueAction(() => OnTcOffsetWritten(values, node), TunableWhite.TcOffsetValues, ReadWriteStatus.Write, node);
    }

    protected abstract void OnTcOffsetWritten(byte[] values, NetworkNode node);

    /// <summary>
    /// Subclasses turn a received message into rows of the tables above. The offset table has a
    /// separate parser, matching its separate read and write path.
    /// </summary>
    protected abstract void ParseFeatureMessage(CommunicationMessage message);
    protected abstract void ParseTcOffsetMessage(CommunicationMessage message);
}
