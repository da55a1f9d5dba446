/*
 * Reads and writes two tunable-white memory banks on a network node and turns each read reply into
 * rows in the FeatureData tables. Each On...Read override reads one bank and hands over a parse
 * method that decodes the reply bytes at fixed offsets. Bank 0 fills most feature tables,
 * including the duty-cycle table, while bank 1 fills only the TC offset. Each write override
 * unlocks its bank, writes the full bank length and then locks the bank again, in that order.
 */
using CommLayer;
using CommLayerInterface;
using DeviceLayerInterface;
using Utility;
using NetworkLayout;
using System.Collections.Generic;
using Utility.EEPROM.TunableWhite;

// this is just memory bank reader for TW 
internal class TunableWhiteMemoryReader : TunableWhiteScript
{
    /// <summary>
    /// Each duty-cycle entry is one percentage byte plus a two-byte temperature, which is why the
    /// entry size is 3.
    /// </summary>
    private const int DutyCycleEntries = 21;
    private const int DutyCycleEntrySize = 3;

    /// <summary>
    /// The communication manager goes straight to the base class, and nothing else is set up here.
    /// </summary>
    public TunableWhiteMemoryReader(ICommunicationManager commManager) : base(commManager)
    {

    }

    /// <summary>
    /// Names exactly the two banks that the read and write overrides below use, bank 0 first and
    /// then bank 1.
    /// </summary>
    public override List<ushort> UsedMemoryBanks()
    {
        return new List<ushort> { TunableWhiteMembankConstants.TwMemBank0, TunableWhiteMembankConstants.TwMemBank1 };
    }

    // this reads only properties and present control memory bank 
    protected override void OnValuesRead(NetworkNode node)
    {
        // The whole of bank 0 is read from its start address, and the reply goes to
        // ParseFeatureMessage, which takes every offset it reads from this one buffer.
        ReadMemoryBank(TunableWhiteMembankConstants.TwMemBank0, TunableWhiteMembankConstants.TwMemBank0Length, TunableWhiteMembankConstants.TwMemBank0StartAddress, ParseFeatureMessage, node);
    }

    // this reads only the ssd memory bank 
    protected override void OnTcOffsetRead(NetworkNode node)
    {
        // Bank 1 is read with ParseTcOffsetMessage, not ParseFeatureMessage as bank 0 is. Swapping
        // the two changes how the reply is handled.
        ReadMemoryBank(TunableWhiteMembankConstants.TwMemBank1, TunableWhiteMembankConstants.TwMemBank1Length, TunableWhiteMembankConstants.TwMemBank1StartAddress, ParseTcOffsetMessage, node);
    }

    /// <summary>
    /// Writes to bank 0 are bracketed by unlock and lock, so the bank is locked again once the
    /// write has been issued.
    /// </summary>
    protected override void OnValuesWritten(byte[] values, NetworkNode node)
    {
        UnlockMemoryBank(TunableWhiteMembankConstants.TwMemBank0, node);
        // The length passed is the bank-length constant, not values.Length, so callers are
        // expected to supply a values array that matches bank 0's layout and size.
        WriteMemoryBank(TunableWhiteMembankConstants.TwMemBank0, TunableWhiteMembankConstants.TwMemBank0Length, values, node);
        LockMemoryBank(TunableWhiteMembankConstants.TwMemBank0, node);
    }

    /// <summary>
    /// This mirrors the bank 0 write, step for step, for bank 1 (the TC offset bank).
    /// </summary>
    protected override void OnTcOffsetWritten(byte[] values, NetworkNode node)
    {
        UnlockMemoryBank(TunableWhiteMembankConstants.TwMemBank1, node);
        WriteMemoryBank(TunableWhiteMembankConstants.TwMemBank1, TunableWhiteMembankConstants.TwMemBank1Length, values, node);
        LockMemoryBank(TunableWhiteMembankConstants.TwMemBank1, node);
    }

    // ParseFeatureMessage handles objective and read writeable properties
    // values in message are stored in EEPROM's property and present control structs 
    protected override void ParseFeatureMessage(CommunicationMessage message)
    {
        // The configuration method is a single byte, unlike the two-byte fields that follow.
        byte configurationMethod = message.Data[TunableWhiteMembankOffsets.TwConfigurationMethod];

        // Each two-byte field passes its LSB offset first and its MSB offset second to
        // Conversion.ToUShort, and the duty-cycle loop keeps that argument order.
        ushort coolX = Conversion.ToUShort(message.Data[TunableWhiteMembankOffsets.CoolXLsb], message.Data[TunableWhiteMembankOffsets.CoolXMsb]);
        ushort coolY = Conversion.ToUShort(message.Data[TunableWhiteMembankOffsets.CoolYLsb], message.Data[TunableWhiteMembankOffsets.CoolYMsb]);
        ushort warmX = Conversion.ToUShort(message.Data[TunableWhiteMembankOffsets.WarmXLsb], message.Data[TunableWhiteMembankOffsets.WarmXMsb]);
        ushort warmY = Conversion.ToUShort(message.Data[TunableWhiteMembankOffsets.WarmYLsb], message.Data[TunableWhiteMembankOffsets.WarmYMsb]);
        // Rows.Add appends, so every parse adds a new row to each table instead of replacing the
        // previous value, and repeated reads of the same node accumulate rows.
        FeatureData[FeatureSet.TunableWhite.ConfigurationMethod].Rows.Add(configurationMethod);
        FeatureData[FeatureSet.TunableWhite.CoolX].Rows.Add(coolX);
        FeatureData[FeatureSet.TunableWhite.CoolY].Rows.Add(coolY);
        FeatureData[FeatureSet.TunableWhite.WarmX].Rows.Add(warmX);
        FeatureData[FeatureSet.TunableWhite.WarmY].Rows.Add(warmY);

        // Physical values
        ushort tcPhysicalCoolest = Conversion.ToUShort(message.Data[TunableWhiteMembankOffsets.TCPhysicalCoolestLsb], message.Data[TunableWhiteMembankOffsets.TCPhysicalCoolestMsb]);
        // The physical coolest and warmest TC are decoded separately from TcCoolest and TcWarmest
        // further down, which use their own offsets.
        ushort tcPhysicalWarmest = Conversion.ToUShort(message.Data[TunableWhiteMembankOffsets.TCPhysicalWarmestLsb], message.Data[TunableWhiteMembankOffsets.TCPhysicalWarmestMsb]);
        FeatureData[FeatureSet.TunableWhite.TcPhysicalCoolest].Rows.Add(tcPhysicalCoolest);
        FeatureData[FeatureSet.TunableWhite.TcPhysicalWarmest].Rows.Add(tcPhysicalWarmest);

        // LM values 
        ushort coolRatedLm = Conversion.ToUShort(message.Data[TunableWhiteMembankOffsets.CoolRatedLmLsb], message.Data[TunableWhiteMembankOffsets.CoolRatedLmMsb]);
        ushort warmRatedLm = Conversion.ToUShort(message.Data[TunableWhiteMembankOffsets.WarmRatedLmLsb], message.Data[TunableWhiteMembankOffsets.WarmRatedLmMsb]);
        FeatureData[FeatureSet.TunableWhite.CoolRatedLm].Rows.Add(coolRatedLm);
        FeatureData[FeatureSet.TunableWhite.WarmRatedLm].Rows.Add(warmRatedLm);

        // other values
        byte lightOutputOverTc = message.Data[TunableWhiteMembankOffsets.LightOutputOverTc];
        // Light output over TC is a single byte, while the power-on TC next to it is a two-byte
        // value.
        ushort powerOnTc = Conversion.ToUShort(message.Data[TunableWhiteMembankOffsets.PowerOnTcLsb], message.Data[TunableWhiteMembankOffsets.PowerOnTcMsb]);
        ushort coolRatedCurrent = Conversion.ToUShort(message.Data[TunableWhiteMembankOffsets.CoolRatedCurrentLsb], message.Data[TunableWhiteMembankOffsets.CoolRatedCurrentMsb]);
        ushort warmRatedCurrent = Conversion.ToUShort(message.Data[TunableWhiteMembankOffsets.WarmRatedCurrentLsb], message.Data[TunableWhiteMembankOffsets.WarmRatedCurrentMsb]);
        FeatureData[FeatureSet.TunableWhite.LightOutputOverTc].Rows.Add(lightOutputOverTc);
        FeatureData[FeatureSet.TunableWhite.PowerOnTc].Rows.Add(powerOnTc);
        FeatureData[FeatureSet.TunableWhite.CoolRatedCurrent].Rows.Add(coolRatedCurrent);
        FeatureData[FeatureSet.TunableWhite.WarmRatedCurrent].Rows.Add(warmRatedCurrent);

        // These four values are decoded together but added to their tables only after
        // SystemFailureTc has been read.
        ushort tcCoolest = Conversion.ToUShort(message.Data[TunableWhiteMembankOffsets.TcCoolestLsb], message.Data[TunableWhiteMembankOffsets.TcCoolestMsb]);
        ushort tcWarmest = Conversion.ToUShort(message.Data[TunableWhiteMembankOffsets.TcWarmestLsb], message.Data[TunableWhiteMembankOffsets.TcWarmestMsb]);
        ushort coolAoc = Conversion.ToUShort(message.Data[TunableWhiteMembankOffsets.CoolAocLsb], message.Data[TunableWhiteMembankOffsets.CoolAocMsb]);
        ushort warmAoc = Conversion.ToUShort(message.Data[TunableWhiteMembankOffsets.WarmAocLsb], message.Data[TunableWhiteMembankOffsets.WarmAocMsb]);

        // System failure TC is read as an unsigned two-byte value, like the other TC fields in
        // bank 0.
        ushort systemFailureTc = Conversion.ToUShort(message.Data[TunableWhiteMembankOffsets.SystemFailureTcLsb], message.Data[TunableWhiteMembankOffsets.SystemFailureTcMsb]);


        FeatureData[FeatureSet.TunableWhite.TcCoolest].Rows.Add(tcCoolest);
        FeatureData[FeatureSet.TunableWhite.TcWarmest].Rows.Add(tcWarmest);
        FeatureData[FeatureSet.TunableWhite.CoolAOC].Rows.Add(coolAoc);
        FeatureData[FeatureSet.TunableWhite.WarmAOC].Rows.Add(warmAoc);

        FeatureData[FeatureSet.TunableWhite.SystemFailureTc].Rows.Add(systemFailureTc);

        // duty cycles: each entry holds a ChannelPercentage followed by a temperature
        for (int entry = 0; entry < DutyCycleEntries; entry++)
        {
            // All 21 entries are read with nothing checked, so message.Data must reach at least
            // DutyCyclesStart + 63 bytes or the last reads run past the end.
            int offset = TunableWhiteMembankOffsets.DutyCyclesStart + entry * DutyCycleEntrySize;
            // Two column values go into one row here, so the DutyCycles table needs a percentage
            // column followed by a temperature column, in that order. The temperature is
            // big-endian: MSB at offset + 1, LSB at offset + 2.
            FeatureData[FeatureSet.TunableWhite.DutyCycles].Rows.Add(message.Data[offset], Conversion.ToUShort(message.Data[offset + 2], message.Data[offset + 1]));
        }
    }

    // Handles all ssd properties 
    protected override void ParseTcOffsetMessage(CommunicationMessage message)
    {
        // The TC offset is decoded with ToShort rather than ToUShort, so unlike every field in
        // bank 0 it is treated as signed and can hold a value below zero.
        short tcOffset = Conversion.ToShort(message.Data[TunableWhiteMembankOffsets.TcOffsetLsb], message.Data[TunableWhiteMembankOffsets.TcOffsetMsb]);
        FeatureData[FeatureSet.TunableWhite.TcOffset].Rows.Add(tcOffset);
    }
}
