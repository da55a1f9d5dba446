/*
 * Moves tunable-white settings between three forms: a typed view model, a FeatureData made of one
 * DataTable per item, and device payloads written or read through a TunableWhiteScript.
 * SetFeatureData fills a clone of Model from FeatureData, and GetFeatureData builds FeatureData
 * from Model, but only when the model is valid and saving is allowed. ReadConfiguration requests
 * two groups, Values and TcOffsetValues, and HandleFeatureDataReceived sends each arriving group
 * to a loader that fills TempModel. WriteConfiguration packs Model into one byte buffer for Values
 * and a separate payload for TcOffset. Loading the main group, from a file or from the device,
 * ends with UpdatePropertyValues, which sets the allowed ranges of dependent fields from the
 * loaded physical limits.
 */
using FeatureGenerics;
using FeatureGenerics.DataHandler;
using FeatureGenerics.ViewModel;

using FeatureTunableWhite;

using System.Data;
using Utility;

/// <summary>
/// Keeps no fields of its own; everything lives in the base class. Model is the source for
/// GetFeatureData, for both writes and for the clone in SetFeatureData, while TempModel is the
/// target of both device loaders.
/// </summary>
internal class TunableWhiteDataHandler : FeatureDataHandlerBase, IFileDataHandler
{
    /// <summary>
    /// Passing FeatureSet.TunableWhite.FeatureId makes base.FeatureId that id, which GetFeatureData
    /// then puts into the FeatureData header and into its error message.
    /// </summary>
    public TunableWhiteDataHandler(FeatureViewModel viewModel)
        : base(viewModel, FeatureSet.TunableWhite.FeatureId)
    {
    }

    /// <summary>
    /// Typed view of base.Model; the cast throws InvalidCastException unless the base holds a
    /// TunableWhiteViewModelData, so every member below relies on the base having been given that
    /// type.
    /// </summary>
    private TunableWhiteViewModelData Model
    {
        get { return (TunableWhiteViewModelData)base.Model; }
    }

    /// <summary>
    /// Typed view of base.TempModel, with the same cast rule as Model; LoadValues and
    /// LoadTcOffsetValues write only through this property.
    /// </summary>
    private TunableWhiteViewModelData TempModel
    {
        get { return (TunableWhiteViewModelData)base.TempModel; }
    }

    /// <summary>
    /// Reads the same IsValid flag that GetFeatureData checks before it emits any items, so a
    /// caller can learn ahead of time whether saving would produce data or an error.
    /// </summary>
    public bool IsDataValidForSaving()
    {
        return base.Model.IsValid;
    }

    public FeatureViewModel SetFeatureData(FeatureData data, bool allowLoadingEnabled, bool allowLoadingConfiguration)
    {
        // All file values are written into this clone, and the clone is what the method returns;
        // the caller decides whether and how it replaces the current model.
        var newModel = (TunableWhiteViewModelData)Model.Clone();

        // When configuration loading is not allowed, the clone is returned with only Validate
        // applied; allowLoadingEnabled plays no part in the result.
        if (allowLoadingConfiguration == true)
        {
            // The assignments sit between SuspendEvents and ResumeEvents; if any lookup or cast
            // below throws, ResumeEvents is not reached and the clone stays suspended when the
            // exception leaves the method.
            newModel.SuspendEvents();

            // Each scalar item is found by its feature name and read from row 0 of its table, so
            // an empty table fails at Rows[0]. The casts unbox, so the stored object must already
            // be the exact target type: a value held as int 5 fails the (byte) cast even though 5
            // fits in a byte. GetFeatureData types its columns to match these casts.
            var itemData = data.ItemData[FeatureSet.TunableWhite.ConfigurationMethod];
            newModel.ConfigurationMethod.Value
                = (byte)itemData.FeatureData.Rows[0][FeatureSet.TunableWhite.ConfigurationMethod];

            itemData = data.ItemData[FeatureSet.TunableWhite.CoolX];
            newModel.CoolX.Value = (ushort)itemData.FeatureData.Rows[0][FeatureSet.TunableWhite.CoolX];

            itemData = data.ItemData[FeatureSet.TunableWhite.CoolY];
            newModel.CoolY.Value = (ushort)itemData.FeatureData.Rows[0][FeatureSet.TunableWhite.CoolY];

            itemData = data.ItemData[FeatureSet.TunableWhite.TcPhysicalCoolest];
            newModel.TcPhysicalCoolest.Value = (ushort)itemData.FeatureData.Rows[0][FeatureSet.TunableWhite.TcPhysicalCoolest];

            itemData = data.ItemData[FeatureSet.TunableWhite.CoolRatedLm];
            newModel.CoolRatedLm.Value
                = (ushort)itemData.FeatureData.Rows[0][FeatureSet.TunableWhite.CoolRatedLm];

            itemData = data.ItemData[FeatureSet.TunableWhite.CoolRatedCurrent];
            newModel.CoolRatedCurrent.Value
                = (ushort)itemData.FeatureData.Rows[0][FeatureSet.TunableWhite.CoolRatedCurrent];

            itemData = data.ItemData[FeatureSet.TunableWhite.WarmX];
            newModel.WarmX.Value = (ushort)itemData.FeatureData.Rows[0][FeatureSet.TunableWhite.WarmX];

            itemData = data.ItemData[FeatureSet.TunableWhite.WarmY];
            newModel.WarmY.Value = (ushort)itemData.FeatureData.Rows[0][FeatureSet.TunableWhite.WarmY];

            itemData = data.ItemData[FeatureSet.TunableWhite.TcPhysicalWarmest];
            newModel.TcPhysicalWarmest.Value
                = (ushort)itemData.FeatureData.Rows[0][FeatureSet.TunableWhite.TcPhysicalWarmest];

            itemData = data.ItemData[FeatureSet.TunableWhite.WarmRatedLm];
            newModel.WarmRatedLm.Value
                = (ushort)itemData.FeatureData.Rows[0][FeatureSet.TunableWhite.WarmRatedLm];

            itemData = data.ItemData[FeatureSet.TunableWhite.WarmRatedCurrent];
            newModel.WarmRatedCurrent.Value
                = (ushort)itemData.FeatureData.Rows[0][FeatureSet.TunableWhite.WarmRatedCurrent];

            itemData = data.ItemData[FeatureSet.TunableWhite.LightOutputOverTc];
            newModel.LightOutputOverTc.Value
                = (byte)itemData.FeatureData.Rows[0][FeatureSet.TunableWhite.LightOutputOverTc];

            itemData = data.ItemData[FeatureSet.TunableWhite.PowerOnTc];
            newModel.PowerOnTc.Value = (ushort)itemData.FeatureData.Rows[0][FeatureSet.TunableWhite.PowerOnTc];

            itemData = data.ItemData[FeatureSet.TunableWhite.CoolAOC];
            newModel.CoolAOC.Value = (ushort)itemData.FeatureData.Rows[0][FeatureSet.TunableWhite.CoolAOC];

            itemData = data.ItemData[FeatureSet.TunableWhite.WarmAOC];
            newModel.WarmAOC.Value = (ushort)itemData.FeatureData.Rows[0][FeatureSet.TunableWhite.WarmAOC];

            // Duty cycles are the only multi-row item, so the whole table goes to
            // LoadDutyCyclesData, which replaces the clone's parameter list rather than reading
            // just row 0.
            itemData = data.ItemData[FeatureSet.TunableWhite.DutyCycles];
            LoadDutyCyclesData(itemData.FeatureData, newModel);

            itemData = data.ItemData[FeatureSet.TunableWhite.TcCoolest];
            newModel.TcCoolest.Value = (ushort)itemData.FeatureData.Rows[0][FeatureSet.TunableWhite.TcCoolest];

            itemData = data.ItemData[FeatureSet.TunableWhite.TcWarmest];
            newModel.TcWarmest.Value = (ushort)itemData.FeatureData.Rows[0][FeatureSet.TunableWhite.TcWarmest];

            itemData = data.ItemData[FeatureSet.TunableWhite.SystemFailureTc];
            newModel.SystemFailureTc.Value = (ushort)itemData.FeatureData.Rows[0][FeatureSet.TunableWhite.SystemFailureTc];

            // TcOffset is the only signed field; it unboxes as short, matching the short column
            // written in GetFeatureData.
            itemData = data.ItemData[FeatureSet.TunableWhite.TcOffset];
            newModel.TcOffset.Value = (short)itemData.FeatureData.Rows[0][FeatureSet.TunableWhite.TcOffset];

            // Runs after TcPhysicalWarmest and TcPhysicalCoolest have been set, so the derived
            // ranges come from the file's limits, and before ResumeEvents, so the new bounds are
            // already in place when events resume.
            UpdatePropertyValues(newModel);

            newModel.ResumeEvents();
        }

        // Validate is called on both branches, so the returned model is validated even when no
        // configuration was loaded.
        newModel.Validate();

        return newModel;
    }

    public FeatureData GetFeatureData(bool allowSaving)
    {
        // The header is built first from FeatureId, FeatureIdExtension and FeatureVersion, so both
        // early-exit paths still return an identified FeatureData that simply has no items.
        var featureData = new FeatureData(base.FeatureId, base.Model.FeatureIdExtension, base.Model.FeatureVersion);

        // An invalid model reports a formatted error, with FeatureId substituted into the message,
        // and returns the empty header instead of partial data.
        if (this.Model.IsValid == false)
        {
            var message = string.Format(
                FeatureGenericStrings.DataHandler_Error_FeatureDataIsInvalid,
                base.FeatureId);

            // The error is sent with a null detail string; only the formatted message carries
            // information.
            const string ErrorMessageDetail = null;

            base.InvokeErrorMessage(message, ErrorMessageDetail);

            return featureData;
        }

        // With allowSaving false the empty header is returned and no error is raised, unlike the
        // invalid-model path.
        if (allowSaving == true)
        {
            {
                // Each scalar item is a DataTable named after the item, with one column of the
                // same name and a single row. This is the shape SetFeatureData reads back through
                // Rows[0][name], and the column type fixes the boxed type that its unboxing cast
                // will meet.
                var dataTable = new System.Data.DataTable(FeatureSet.TunableWhite.ConfigurationMethod);
                dataTable.Columns.Add(FeatureSet.TunableWhite.ConfigurationMethod, typeof(byte));
                dataTable.Rows.Add(this.Model.ConfigurationMethod.Value);

                var itemData = new FeatureItemData
                {
                    ItemName = FeatureSet.TunableWhite.ConfigurationMethod, 
                    FeatureData = dataTable
                };
                featureData.ItemData.Add(itemData.ItemName, itemData);
            }

            {
                // The same one-row pattern repeats for every remaining scalar; only the column
                // type varies: byte for ConfigurationMethod and LightOutputOverTc, short for
                // TcOffset, and ushort for all the others.
                var dataTable = new System.Data.DataTable(FeatureSet.TunableWhite.CoolX);
                dataTable.Columns.Add(FeatureSet.TunableWhite.CoolX, typeof(ushort));
                dataTable.Rows.Add(this.Model.CoolX.Value);

                var itemData = new FeatureItemData { ItemName = FeatureSet.TunableWhite.CoolX, FeatureData = dataTable };
                featureData.ItemData.Add(itemData.ItemName, itemData);
            }

            {
                var dataTable = new System.Data.DataTable(FeatureSet.TunableWhite.CoolY);
                dataTable.Columns.Add(FeatureSet.TunableWhite.CoolY, typeof(ushort));
                dataTable.Rows.Add(this.Model.CoolY.Value);

                var itemData = new FeatureItemData { ItemName = FeatureSet.TunableWhite.CoolY, FeatureData = dataTable };
                featureData.ItemData.Add(itemData.ItemName, itemData);
            }

            {
                var dataTable = new System.Data.DataTable(FeatureSet.TunableWhite.TcPhysicalCoolest);
                dataTable.Columns.Add(FeatureSet.TunableWhite.TcPhysicalCoolest, typeof(ushort));
                dataTable.Rows.Add(this.Model.TcPhysicalCoolest.Value);

                var itemData = new FeatureItemData
                {
                    ItemName = FeatureSet.TunableWhite.TcPhysicalCoolest, 
                    FeatureData = dataTable
                };
                featureData.ItemData.Add(itemData.ItemName, itemData);
            }

            {
                var dataTable = new System.Data.DataTable(FeatureSet.TunableWhite.CoolRatedLm);
                dataTable.Columns.Add(FeatureSet.TunableWhite.CoolRatedLm, typeof(ushort));
                dataTable.Rows.Add(this.Model.CoolRatedLm.Value);

                var itemData = new FeatureItemData
                {
                    ItemName = FeatureSet.TunableWhite.CoolRatedLm, 
                    FeatureData = dataTable
                };
                featureData.ItemData.Add(itemData.ItemName, itemData);
            }

            {
                var dataTable = new System.Data.DataTable(FeatureSet.TunableWhite.CoolRatedCurrent);
                dataTable.Columns.Add(FeatureSet.TunableWhite.CoolRatedCurrent, typeof(ushort));
                dataTable.Rows.Add(this.Model.CoolRatedCurrent.Value);

                var itemData = new FeatureItemData
                {
                    ItemName = FeatureSet.TunableWhite.CoolRatedCurrent, 
                    FeatureData = dataTable
                };
                featureData.ItemData.Add(itemData.ItemName, itemData);
            }

            {
                var dataTable = new System.Data.DataTable(FeatureSet.TunableWhite.WarmX);
                dataTable.Columns.Add(FeatureSet.TunableWhite.WarmX, typeof(ushort));
                dataTable.Rows.Add(this.Model.WarmX.Value);

                var itemData = new FeatureItemData { ItemName = FeatureSet.TunableWhite.WarmX, FeatureData = dataTable };
                featureData.ItemData.Add(itemData.ItemName, itemData);
            }

            {
                var dataTable = new System.Data.DataTable(FeatureSet.TunableWhite.WarmY);
                dataTable.Columns.Add(FeatureSet.TunableWhite.WarmY, typeof(ushort));
                dataTable.Rows.Add(this.Model.WarmY.Value);

                var itemData = new FeatureItemData { ItemName = FeatureSet.TunableWhite.WarmY, FeatureData = dataTable };
                featureData.ItemData.Add(itemData.ItemName, itemData);
            }

            {
                var dataTable = new System.Data.DataTable(FeatureSet.TunableWhite.TcPhysicalWarmest);
                dataTable.Columns.Add(FeatureSet.TunableWhite.TcPhysicalWarmest, typeof(ushort));
                dataTable.Rows.Add(this.Model.TcPhysicalWarmest.Value);

                var itemData = new FeatureItemData
                {
                    ItemName = FeatureSet.TunableWhite.TcPhysicalWarmest, 
                    FeatureData = dataTable
                };
                featureData.ItemData.Add(itemData.ItemName, itemData);
            }

            {
                var dataTable = new System.Data.DataTable(FeatureSet.TunableWhite.WarmRatedLm);
                dataTable.Columns.Add(FeatureSet.TunableWhite.WarmRatedLm, typeof(ushort));
                dataTable.Rows.Add(this.Model.WarmRatedLm.Value);

                var itemData = new FeatureItemData
                {
                    ItemName = FeatureSet.TunableWhite.WarmRatedLm, 
                    FeatureData = dataTable
                };
                featureData.ItemData.Add(itemData.ItemName, itemData);
            }

            {
                var dataTable = new System.Data.DataTable(FeatureSet.TunableWhite.WarmRatedCurrent);
                dataTable.Columns.Add(FeatureSet.TunableWhite.WarmRatedCurrent, typeof(ushort));
                dataTable.Rows.Add(this.Model.WarmRatedCurrent.Value);

                var itemData = new FeatureItemData
                {
                    ItemName = FeatureSet.TunableWhite.WarmRatedCurrent, 
                    FeatureData = dataTable
                };
                featureData.ItemData.Add(itemData.ItemName, itemData);
            }

            {
                // The byte column matches the (byte) unboxing in SetFeatureData; a ushort column
                // here would make that cast throw on reload.
                var dataTable = new System.Data.DataTable(FeatureSet.TunableWhite.LightOutputOverTc);
                dataTable.Columns.Add(FeatureSet.TunableWhite.LightOutputOverTc, typeof(byte));
                dataTable.Rows.Add(this.Model.LightOutputOverTc.Value);

                var itemData = new FeatureItemData
                {
                    ItemName = FeatureSet.TunableWhite.LightOutputOverTc, 
                    FeatureData = dataTable
                };
                featureData.ItemData.Add(itemData.ItemName, itemData);
            }

            {
                var dataTable = new System.Data.DataTable(FeatureSet.TunableWhite.PowerOnTc);
                dataTable.Columns.Add(FeatureSet.TunableWhite.PowerOnTc, typeof(ushort));
                dataTable.Rows.Add(this.Model.PowerOnTc.Value);

                var itemData = new FeatureItemData { ItemName = FeatureSet.TunableWhite.PowerOnTc, FeatureData = dataTable };
                featureData.ItemData.Add(itemData.ItemName, itemData);
            }

            {
                var dataTable = new System.Data.DataTable(FeatureSet.TunableWhite.CoolAOC);
                dataTable.Columns.Add(FeatureSet.TunableWhite.CoolAOC, typeof(ushort));
                dataTable.Rows.Add(this.Model.CoolAOC.Value);

                var itemData = new FeatureItemData { ItemName = FeatureSet.TunableWhite.CoolAOC, FeatureData = dataTable };
                featureData.ItemData.Add(itemData.ItemName, itemData);
            }

            {
                var dataTable = new System.Data.DataTable(FeatureSet.TunableWhite.WarmAOC);
                dataTable.Columns.Add(FeatureSet.TunableWhite.WarmAOC, typeof(ushort));
                dataTable.Rows.Add(this.Model.WarmAOC.Value);

                var itemData = new FeatureItemData { ItemName = FeatureSet.TunableWhite.WarmAOC, FeatureData = dataTable };
                featureData.ItemData.Add(itemData.ItemName, itemData);
            }

            {
                // The duty-cycle table has no name and two columns, DutyCycle (byte) and then
                // Mirek (ushort), in that order, because LoadDutyCyclesData reads row[0] and
                // row[1] by position. Reordering the columns would make those casts fail on
                // reload.
                var dataTable = new System.Data.DataTable();
                dataTable.Columns.Add(FeatureSet.TunableWhite.DutyCycle, typeof(byte));
                dataTable.Columns.Add(FeatureSet.TunableWhite.Mirek, typeof(ushort));

                // One row per parameter, in list order; an empty list yields a zero-row table,
                // which reloads as an empty list.
                foreach (var parameter in Model.DutyCycles.Parameters)
                {
                    // NewRow gives a row with this table's schema, so the values can be set by
                    // column name before the row is added.
                    var dataRow = dataTable.NewRow();
                    dataRow[FeatureSet.TunableWhite.DutyCycle] = parameter.DutyCycle.Value;
                    dataRow[FeatureSet.TunableWhite.Mirek] = parameter.Mirek.Value;

                    dataTable.Rows.Add(dataRow);
                }

                // The item is keyed by the plural DutyCycles name, while its columns use DutyCycle
                // and Mirek; SetFeatureData looks the item up by that same plural key.
                var itemData = new FeatureItemData
                {
                    ItemName = FeatureSet.TunableWhite.DutyCycles,
                    FeatureData = dataTable
                };
                featureData.ItemData.Add(itemData.ItemName, itemData);
            }

            {
                var dataTable = new System.Data.DataTable(FeatureSet.TunableWhite.TcCoolest);
                dataTable.Columns.Add(FeatureSet.TunableWhite.TcCoolest, typeof(ushort));
                dataTable.Rows.Add(this.Model.TcCoolest.Value);

                var itemData = new FeatureItemData { ItemName = FeatureSet.TunableWhite.TcCoolest, FeatureData = dataTable };
                featureData.ItemData.Add(itemData.ItemName, itemData);
            }

            {
                var dataTable = new System.Data.DataTable(FeatureSet.TunableWhite.TcWarmest);
                dataTable.Columns.Add(FeatureSet.TunableWhite.TcWarmest, typeof(ushort));
                dataTable.Rows.Add(this.Model.TcWarmest.Value);

                var itemData = new FeatureItemData { ItemName = FeatureSet.TunableWhite.TcWarmest, FeatureData = dataTable };
                featureData.ItemData.Add(itemData.ItemName, itemData);
            }

            {
                var dataTable = new System.Data.DataTable(FeatureSet.TunableWhite.SystemFailureTc);
                dataTable.Columns.Add(FeatureSet.TunableWhite.SystemFailureTc, typeof(ushort));
                dataTable.Rows.Add(this.Model.SystemFailureTc.Value);

                var itemData = new FeatureItemData
                {
                    ItemName = FeatureSet.TunableWhite.SystemFailureTc,
                    FeatureData = dataTable
                };
                featureData.ItemData.Add(itemData.ItemName, itemData);
            }

            {
                var dataTable = new System.Data.DataTable(FeatureSet.TunableWhite.TcOffset);
                // A short column keeps negative offsets intact and matches the (short) unboxing in
                // SetFeatureData.
                dataTable.Columns.Add(FeatureSet.TunableWhite.TcOffset, typeof(short));
                dataTable.Rows.Add(this.Model.TcOffset.Value);

                var itemData = new FeatureItemData { ItemName = FeatureSet.TunableWhite.TcOffset, FeatureData = dataTable };
                featureData.ItemData.Add(itemData.ItemName, itemData);
            }
        }

        return featureData;
    }

    public override void ReadConfiguration()
    {
        // Script is cast to TunableWhiteScript so that its feature-specific read calls are
        // available.
        var script = (TunableWhiteScript)base.Script;

        // Two reads from base.ReadNode, each wrapped in ExecuteReadWriteFunction and tagged with a
        // group name. HandleFeatureDataReceived compares against these same names, so a tag
        // changed here must also change there, or the arriving data is never loaded.
        base.ExecuteReadWriteFunction(() => script.ResetAndReadValues(base.ReadNode), FeatureSet.TunableWhite.Values);
        base.ExecuteReadWriteFunction(() => script.ReadTcOffset(base.ReadNode), FeatureSet.TunableWhite.TcOffsetValues);
    }

    public override void WriteConfiguration()
    {
        // The main Values buffer is written first and TcOffset afterwards, each as its own script
        // call with its own group tag.
        WriteValuesConfiguration();
        WriteTcOffsetValuesConfiguration();
    }

    /// <summary>
    /// Sends each received group to its loader by exact name match; any other name is ignored
    /// without error.
    /// </summary>
    public override void HandleFeatureDataReceived(string featureName)
    {
        if (featureName == FeatureSet.TunableWhite.Values)
        {
            LoadValues();
        }
        else if (featureName == FeatureSet.TunableWhite.TcOffsetValues)
        {
            LoadTcOffsetValues();
        }
    }

    #region Values

    /// <summary>
    /// Fetches every item's table from the script before assigning anything, so if a fetch throws,
    /// TempModel has not changed yet. Field&lt;T&gt; throws InvalidCastException when the stored
    /// type differs from T, and also for DBNull because T is a non-nullable value type, so a
    /// failure partway leaves the earlier fields already set.
    /// </summary>
    private void LoadValues()
    {
        var configurationMethodData = base.Script.GetData(FeatureSet.TunableWhite.ConfigurationMethod);
        var coolXData = base.Script.GetData(FeatureSet.TunableWhite.CoolX);
        var coolYData = base.Script.GetData(FeatureSet.TunableWhite.CoolY);
        var tcPhysicalCoolestData = base.Script.GetData(FeatureSet.TunableWhite.TcPhysicalCoolest);
        var coolRatedLmData = base.Script.GetData(FeatureSet.TunableWhite.CoolRatedLm);
        var coolRatedCurrentData = base.Script.GetData(FeatureSet.TunableWhite.CoolRatedCurrent);
        var warmXData = base.Script.GetData(FeatureSet.TunableWhite.WarmX);
        var warmYData = base.Script.GetData(FeatureSet.TunableWhite.WarmY);
        var tcPhysicalWarmestData = base.Script.GetData(FeatureSet.TunableWhite.TcPhysicalWarmest);
        var warmRatedLmData = base.Script.GetData(FeatureSet.TunableWhite.WarmRatedLm);
        var warmRatedCurrentData = base.Script.GetData(FeatureSet.TunableWhite.WarmRatedCurrent);
        var lightOutputOverTcData = base.Script.GetData(FeatureSet.TunableWhite.LightOutputOverTc);
        var powerOnTcData = base.Script.GetData(FeatureSet.TunableWhite.PowerOnTc);
        var coolAocData = base.Script.GetData(FeatureSet.TunableWhite.CoolAOC);
        var warmAocData = base.Script.GetData(FeatureSet.TunableWhite.WarmAOC);

        var dutyCyclesData = base.Script.GetData(FeatureSet.TunableWhite.DutyCycles);

        var tcCoolestData = base.Script.GetData(FeatureSet.TunableWhite.TcCoolest);
        var tcWarmestData = base.Script.GetData(FeatureSet.TunableWhite.TcWarmest);
        var systemFailureTcData = base.Script.GetData(FeatureSet.TunableWhite.SystemFailureTc);

        // Each assignment reads row 0 of its table, so the script must supply at least one row per
        // item.
        this.TempModel.ConfigurationMethod.Value = configurationMethodData.Rows[0].Field<byte>(FeatureSet.TunableWhite.ConfigurationMethod);
        this.TempModel.CoolX.Value = coolXData.Rows[0].Field<ushort>(FeatureSet.TunableWhite.CoolX);
        this.TempModel.CoolY.Value = coolYData.Rows[0].Field<ushort>(FeatureSet.TunableWhite.CoolY);
        this.TempModel.TcPhysicalCoolest.Value = tcPhysicalCoolestData.Rows[0].Field<ushort>(FeatureSet.TunableWhite.TcPhysicalCoolest);
        this.TempModel.CoolRatedLm.Value = coolRatedLmData.Rows[0].Field<ushort>(FeatureSet.TunableWhite.CoolRatedLm);
        this.TempModel.CoolRatedCurrent.Value = coolRatedCurrentData.Rows[0].Field<ushort>(FeatureSet.TunableWhite.CoolRatedCurrent);
        this.TempModel.WarmX.Value = warmXData.Rows[0].Field<ushort>(FeatureSet.TunableWhite.WarmX);
        this.TempModel.WarmY.Value = warmYData.Rows[0].Field<ushort>(FeatureSet.TunableWhite.WarmY);
        this.TempModel.TcPhysicalWarmest.Value = tcPhysicalWarmestData.Rows[0].Field<ushort>(FeatureSet.TunableWhite.TcPhysicalWarmest);
        this.TempModel.WarmRatedLm.Value = warmRatedLmData.Rows[0].Field<ushort>(FeatureSet.TunableWhite.WarmRatedLm);
        this.TempModel.WarmRatedCurrent.Value = warmRatedCurrentData.Rows[0].Field<ushort>(FeatureSet.TunableWhite.WarmRatedCurrent);
        this.TempModel.LightOutputOverTc.Value = lightOutputOverTcData.Rows[0].Field<byte>(FeatureSet.TunableWhite.LightOutputOverTc);
        this.TempModel.PowerOnTc.Value = powerOnTcData.Rows[0].Field<ushort>(FeatureSet.TunableWhite.PowerOnTc);
        this.TempModel.CoolAOC.Value = coolAocData.Rows[0].Field<ushort>(FeatureSet.TunableWhite.CoolAOC);
        this.TempModel.WarmAOC.Value = warmAocData.Rows[0].Field<ushort>(FeatureSet.TunableWhite.WarmAOC);

        // Duty cycles load in the middle of the sequence, the same position as in SetFeatureData
        // and in the write buffer.
        LoadDutyCyclesData(dutyCyclesData, this.TempModel);

        this.TempModel.TcCoolest.Value = tcCoolestData.Rows[0].Field<ushort>(FeatureSet.TunableWhite.TcCoolest);
        this.TempModel.TcWarmest.Value = tcWarmestData.Rows[0].Field<ushort>(FeatureSet.TunableWhite.TcWarmest);
        this.TempModel.SystemFailureTc.Value = systemFailureTcData.Rows[0].Field<ushort>(FeatureSet.TunableWhite.SystemFailureTc);

        // Run last so the ranges reflect the TcPhysical limits just read; TcOffset belongs to the
        // other group, and no range computed there depends on it.
        UpdatePropertyValues(this.TempModel);
    }

    /// <summary>
    /// Clears the list first so a reload replaces the entries instead of appending to them. It
    /// reads columns by position, duty cycle at 0 and mirek at 1, and unboxes them as byte and
    /// ushort, so a table with other column order or types throws. A zero-row table leaves the list
    /// empty.
    /// </summary>
    private void LoadDutyCyclesData(DataTable data, TunableWhiteViewModelData viewModel)
    {
        viewModel.DutyCycles.Parameters.Clear();

        foreach (DataRow row in data.Rows)
        {
            var parameter = new DutyCyclesParameter((byte)row[0], (ushort)row[1]);

            viewModel.DutyCycles.Parameters.Add(parameter);
        }
    }

    /// <summary>
    /// Builds the single Values payload. The buffer length and nearly every offset come from
    /// ConstantTable, and only offsets 0 and 1 are literals; every index used must fall inside the
    /// length or IndexOutOfRangeException is thrown before anything is sent. Bytes that no
    /// statement assigns stay zero, because new arrays are zero-filled.
    /// </summary>
    private void WriteValuesConfiguration()
    {
        var script = (TunableWhiteScript)base.Script;

        var values = new byte[ConstantTable.GetInt(8)];

        // Byte-sized fields, this one and LightOutputOverTc, are copied as they are into one slot
        // each.
        values[0] = this.Model.ConfigurationMethod.Value;

        // Each 16-bit field is split by Conversion.ToBigEndianByteArray, and element [0] then
        // element [1] are stored. If the split follows its name, most significant byte first, then
        // 4660 (0x1234) is stored as 0x12 followed by 0x34.
        var coolXBigEndianBytes = Conversion.ToBigEndianByteArray(this.Model.CoolX.Value);
        values[1] = coolXBigEndianBytes[0];
        values[ConstantTable.GetInt(3)] = coolXBigEndianBytes[1];

        var coolYBigEndianBytes = Conversion.ToBigEndianByteArray(this.Model.CoolY.Value);
        values[ConstantTable.GetInt(9)] = coolYBigEndianBytes[0];
        values[ConstantTable.GetInt(10)] = coolYBigEndianBytes[1];

        var tcPhysicalCoolestBytes = Conversion.ToBigEndianByteArray((ushort)this.Model.TcPhysicalCoolest.Value);
        values[ConstantTable.GetInt(11)] = tcPhysicalCoolestBytes[0];
        values[ConstantTable.GetInt(12)] = tcPhysicalCoolestBytes[1];

        var coolRatedLmBytes = Conversion.ToBigEndianByteArray((ushort)this.Model.CoolRatedLm.Value);
        values[ConstantTable.GetInt(13)] = coolRatedLmBytes[0];
        values[ConstantTable.GetInt(14)] = coolRatedLmBytes[1];

        var coolRatedCurrentBytes = Conversion.ToBigEndianByteArray((ushort)this.Model.CoolRatedCurrent.Value);
        values[ConstantTable.GetInt(15)] = coolRatedCurrentBytes[0];
        values[ConstantTable.GetInt(16)] = coolRatedCurrentBytes[1];

        var warmXBytes = Conversion.ToBigEndianByteArray(this.Model.WarmX.Value);
        values[ConstantTable.GetInt(17)] = warmXBytes[0];
        values[ConstantTable.GetInt(18)] = warmXBytes[1];
        var warmYBytes = Conversion.ToBigEndianByteArray(this.Model.WarmY.Value);
        values[ConstantTable.GetInt(19)] = warmYBytes[0];
        values[ConstantTable.GetInt(20)] = warmYBytes[1];

        var tcPhysicalWarmestBytes = Conversion.ToBigEndianByteArray((ushort)this.Model.TcPhysicalWarmest.Value);
        values[ConstantTable.GetInt(21)] = tcPhysicalWarmestBytes[0];
        values[ConstantTable.GetInt(22)] = tcPhysicalWarmestBytes[1];

        var warmRatedLmBytes = Conversion.ToBigEndianByteArray((ushort)this.Model.WarmRatedLm.Value);
        values[ConstantTable.GetInt(23)] = warmRatedLmBytes[0];
        values[ConstantTable.GetInt(24)] = warmRatedLmBytes[1];

        var warmRatedCurrentBytes = Conversion.ToBigEndianByteArray((ushort)this.Model.WarmRatedCurrent.Value);
        values[ConstantTable.GetInt(25)] = warmRatedCurrentBytes[0];
        values[ConstantTable.GetInt(26)] = warmRatedCurrentBytes[1];

        // The second single-byte field, stored without conversion.
        values[ConstantTable.GetInt(27)] = this.Model.LightOutputOverTc.Value;

        var powerOnTcBytes = Conversion.ToBigEndianByteArray(this.Model.PowerOnTc.Value);
        values[ConstantTable.GetInt(28)] = powerOnTcBytes[0];
        values[ConstantTable.GetInt(29)] = powerOnTcBytes[1];

        var coolAocBytes = Conversion.ToBigEndianByteArray(this.Model.CoolAOC.Value);
        values[ConstantTable.GetInt(30)] = coolAocBytes[0];
        values[ConstantTable.GetInt(31)] = coolAocBytes[1];

        var warmAocBytes = Conversion.ToBigEndianByteArray(this.Model.WarmAOC.Value);
        values[ConstantTable.GetInt(32)] = warmAocBytes[0];
        values[ConstantTable.GetInt(33)] = warmAocBytes[1];

        // The helper fills the duty-cycle region of this same array in place, so it must run
        // before the write at the end of this method.
        WriteDutyCyclesUsingValues(values);

        // The three Tc fields are converted together and then placed into their own slots after
        // the duty-cycle region is filled.
        var tcCoolestBytes = Conversion.ToBigEndianByteArray(this.Model.TcCoolest.Value);
        var tcWarmestBytes = Conversion.ToBigEndianByteArray(this.Model.TcWarmest.Value);
        var systemFailureTcBytes = Conversion.ToBigEndianByteArray(this.Model.SystemFailureTc.Value);

        values[ConstantTable.GetInt(97)] = tcCoolestBytes[0];
        values[ConstantTable.GetInt(98)] = tcCoolestBytes[1];

        values[ConstantTable.GetInt(99)] = tcWarmestBytes[0];
        values[ConstantTable.GetInt(100)] = tcWarmestBytes[1];

        values[ConstantTable.GetInt(101)] = systemFailureTcBytes[0];
        values[ConstantTable.GetInt(102)] = systemFailureTcBytes[1];

        // The whole buffer is sent in one write to base.WriteNode, tagged Values, the same tag the
        // read uses. The lambda captures the array, so the call runs on whatever the array holds
        // when ExecuteReadWriteFunction invokes it.
        base.ExecuteReadWriteFunction(() => script.WriteValues(values, base.WriteNode), FeatureSet.TunableWhite.Values);
    }

    /// <summary>
    /// Writes each duty-cycle entry as one duty byte followed by the two bytes of its mirek. The
    /// list must contain an entry at every index used here, or indexing fails before
    /// script.WriteValues is reached, and nothing is sent.
    /// </summary>
    private void WriteDutyCyclesUsingValues(byte[] values)
    {
        // Entry 0 uses literal list indices; its buffer offsets, like all later ones, come from
        // ConstantTable.
        values[ConstantTable.GetInt(34)] = Model.DutyCycles.Parameters[0].DutyCycle.Value;
        var mirekBytes = Conversion.ToBigEndianByteArray(Model.DutyCycles.Parameters[0].Mirek.Value);
        values[ConstantTable.GetInt(35)] = mirekBytes[0];
        values[ConstantTable.GetInt(36)] = mirekBytes[1];

        values[ConstantTable.GetInt(37)] = Model.DutyCycles.Parameters[1].DutyCycle.Value;
        mirekBytes = Conversion.ToBigEndianByteArray(Model.DutyCycles.Parameters[1].Mirek.Value);
        values[ConstantTable.GetInt(38)] = mirekBytes[0];
        values[ConstantTable.GetInt(39)] = mirekBytes[1];

        // From this entry on, the list index also comes from ConstantTable, and each block keeps
        // the same layout: duty byte, then mirek element [0], then mirek element [1].
        values[ConstantTable.GetInt(40)] = Model.DutyCycles.Parameters[ConstantTable.GetInt(3)].DutyCycle.Value;
        mirekBytes = Conversion.ToBigEndianByteArray(Model.DutyCycles.Parameters[ConstantTable.GetInt(3)].Mirek.Value);
        values[ConstantTable.GetInt(41)] = mirekBytes[0];
        values[ConstantTable.GetInt(42)] = mirekBytes[1];

        values[ConstantTable.GetInt(43)] = Model.DutyCycles.Parameters[ConstantTable.GetInt(9)].DutyCycle.Value;
        mirekBytes = Conversion.ToBigEndianByteArray(Model.DutyCycles.Parameters[ConstantTable.GetInt(9)].Mirek.Value);
        values[ConstantTable.GetInt(44)] = mirekBytes[0];
        values[ConstantTable.GetInt(45)] = mirekBytes[1];

        values[ConstantTable.GetInt(46)] = Model.DutyCycles.Parameters[ConstantTable.GetInt(10)].DutyCycle.Value;
        mirekBytes = Conversion.ToBigEndianByteArray(Model.DutyCycles.Parameters[ConstantTable.GetInt(10)].Mirek.Value);
        values[ConstantTable.GetInt(47)] = mirekBytes[0];
        values[ConstantTable.GetInt(48)] = mirekBytes[1];

        values[ConstantTable.GetInt(49)] = Model.DutyCycles.Parameters[ConstantTable.GetInt(11)].DutyCycle.Value;
        mirekBytes = Conversion.ToBigEndianByteArray(Model.DutyCycles.Parameters[ConstantTable.GetInt(11)].Mirek.Value);
        values[ConstantTable.GetInt(50)] = mirekBytes[0];
        values[ConstantTable.GetInt(51)] = mirekBytes[1];

        values[ConstantTable.GetInt(52)] = Model.DutyCycles.Parameters[ConstantTable.GetInt(12)].DutyCycle.Value;
        mirekBytes = Conversion.ToBigEndianByteArray(Model.DutyCycles.Parameters[ConstantTable.GetInt(12)].Mirek.Value);
        values[ConstantTable.GetInt(53)] = mirekBytes[0];
        values[ConstantTable.GetInt(54)] = mirekBytes[1];

        values[ConstantTable.GetInt(55)] = Model.DutyCycles.Parameters[ConstantTable.GetInt(13)].DutyCycle.Value;
        mirekBytes = Conversion.ToBigEndianByteArray(Model.DutyCycles.Parameters[ConstantTable.GetInt(13)].Mirek.Value);
        values[ConstantTable.GetInt(56)] = mirekBytes[0];
        values[ConstantTable.GetInt(57)] = mirekBytes[1];

        values[ConstantTable.GetInt(58)] = Model.DutyCycles.Parameters[ConstantTable.GetInt(14)].DutyCycle.Value;
        mirekBytes = Conversion.ToBigEndianByteArray(Model.DutyCycles.Parameters[ConstantTable.GetInt(14)].Mirek.Value);
        values[ConstantTable.GetInt(59)] = mirekBytes[0];
        values[ConstantTable.GetInt(60)] = mirekBytes[1];

        values[ConstantTable.GetInt(61)] = Model.DutyCycles.Parameters[ConstantTable.GetInt(15)].DutyCycle.Value;
        mirekBytes = Conversion.ToBigEndianByteArray(Model.DutyCycles.Parameters[ConstantTable.GetInt(15)].Mirek.Value);
        values[ConstantTable.GetInt(62)] = mirekBytes[0];
        values[ConstantTable.GetInt(63)] = mirekBytes[1];

        values[ConstantTable.GetInt(64)] = Model.DutyCycles.Parameters[ConstantTable.GetInt(16)].DutyCycle.Value;
        mirekBytes = Conversion.ToBigEndianByteArray(Model.DutyCycles.Parameters[ConstantTable.GetInt(16)].Mirek.Value);
        values[ConstantTable.GetInt(65)] = mirekBytes[0];
        values[ConstantTable.GetInt(66)] = mirekBytes[1];

        values[ConstantTable.GetInt(67)] = Model.DutyCycles.Parameters[ConstantTable.GetInt(17)].DutyCycle.Value;
        mirekBytes = Conversion.ToBigEndianByteArray(Model.DutyCycles.Parameters[ConstantTable.GetInt(17)].Mirek.Value);
        values[ConstantTable.GetInt(68)] = mirekBytes[0];
        values[ConstantTable.GetInt(69)] = mirekBytes[1];

        values[ConstantTable.GetInt(70)] = Model.DutyCycles.Parameters[ConstantTable.GetInt(18)].DutyCycle.Value;
        mirekBytes = Conversion.ToBigEndianByteArray(Model.DutyCycles.Parameters[ConstantTable.GetInt(18)].Mirek.Value);
        values[ConstantTable.GetInt(71)] = mirekBytes[0];
        values[ConstantTable.GetInt(72)] = mirekBytes[1];

        values[ConstantTable.GetInt(73)] = Model.DutyCycles.Parameters[ConstantTable.GetInt(19)].DutyCycle.Value;
        mirekBytes = Conversion.ToBigEndianByteArray(Model.DutyCycles.Parameters[ConstantTable.GetInt(19)].Mirek.Value);
        values[ConstantTable.GetInt(74)] = mirekBytes[0];
        values[ConstantTable.GetInt(75)] = mirekBytes[1];

        values[ConstantTable.GetInt(76)] = Model.DutyCycles.Parameters[ConstantTable.GetInt(20)].DutyCycle.Value;
        mirekBytes = Conversion.ToBigEndianByteArray(Model.DutyCycles.Parameters[ConstantTable.GetInt(20)].Mirek.Value);
        values[ConstantTable.GetInt(77)] = mirekBytes[0];
        values[ConstantTable.GetInt(78)] = mirekBytes[1];

        values[ConstantTable.GetInt(79)] = Model.DutyCycles.Parameters[ConstantTable.GetInt(21)].DutyCycle.Value;
        mirekBytes = Conversion.ToBigEndianByteArray(Model.DutyCycles.Parameters[ConstantTable.GetInt(21)].Mirek.Value);
        values[ConstantTable.GetInt(80)] = mirekBytes[0];
        values[ConstantTable.GetInt(81)] = mirekBytes[1];

        values[ConstantTable.GetInt(82)] = Model.DutyCycles.Parameters[ConstantTable.GetInt(22)].DutyCycle.Value;
        mirekBytes = Conversion.ToBigEndianByteArray(Model.DutyCycles.Parameters[ConstantTable.GetInt(22)].Mirek.Value);
        values[ConstantTable.GetInt(83)] = mirekBytes[0];
        values[ConstantTable.GetInt(84)] = mirekBytes[1];

        values[ConstantTable.GetInt(85)] = Model.DutyCycles.Parameters[ConstantTable.GetInt(23)].DutyCycle.Value;
        mirekBytes = Conversion.ToBigEndianByteArray(Model.DutyCycles.Parameters[ConstantTable.GetInt(23)].Mirek.Value);
        values[ConstantTable.GetInt(86)] = mirekBytes[0];
        values[ConstantTable.GetInt(87)] = mirekBytes[1];

        values[ConstantTable.GetInt(88)] = Model.DutyCycles.Parameters[ConstantTable.GetInt(24)].DutyCycle.Value;
        mirekBytes = Conversion.ToBigEndianByteArray(Model.DutyCycles.Parameters[ConstantTable.GetInt(24)].Mirek.Value);
        values[ConstantTable.GetInt(89)] = mirekBytes[0];
        values[ConstantTable.GetInt(90)] = mirekBytes[1];

        values[ConstantTable.GetInt(91)] = Model.DutyCycles.Parameters[ConstantTable.GetInt(25)].DutyCycle.Value;
        mirekBytes = Conversion.ToBigEndianByteArray(Model.DutyCycles.Parameters[ConstantTable.GetInt(25)].Mirek.Value);
        values[ConstantTable.GetInt(92)] = mirekBytes[0];
        values[ConstantTable.GetInt(93)] = mirekBytes[1];

        // The last entry packed; list entries at indices not named in this method are not written
        // to the buffer.
        values[ConstantTable.GetInt(94)] = Model.DutyCycles.Parameters[ConstantTable.GetInt(26)].DutyCycle.Value;
        mirekBytes = Conversion.ToBigEndianByteArray(Model.DutyCycles.Parameters[ConstantTable.GetInt(26)].Mirek.Value);
        values[ConstantTable.GetInt(95)] = mirekBytes[0];
        values[ConstantTable.GetInt(96)] = mirekBytes[1];
    }

    #endregion

    #region TcOffsetValues

    /// <summary>
    /// Loads only TcOffset from its group, read as a signed short with Field&lt;short&gt;; it does
    /// not call UpdatePropertyValues because no range computed there depends on the offset.
    /// </summary>
    private void LoadTcOffsetValues()
    {
        var tcOffsetData = base.Script.GetData(FeatureSet.TunableWhite.TcOffset);
        this.TempModel.TcOffset.Value = tcOffsetData.Rows[0].Field<short>(FeatureSet.TunableWhite.TcOffset);
    }

    /// <summary>
    /// TcOffset travels separately from the Values buffer, in its own payload tagged
    /// TcOffsetValues. The bytes Conversion returns for the short value are passed on through the
    /// lambda as they are.
    /// </summary>
    private void WriteTcOffsetValuesConfiguration()
    {
        var script = (TunableWhiteScript)base.Script;

        var tcOffsetBigEndianBytes = Conversion.ToBigEndianByteArray(this.Model.TcOffset.Value);

        base.ExecuteReadWriteFunction(() => script.WriteTcOffset(tcOffsetBigEndianBytes, base.WriteNode), FeatureSet.TunableWhite.TcOffsetValues);
    }

    #endregion

    /// <summary>
    /// Derives the allowed ranges of dependent fields from other model values; it changes only Min
    /// and Max, not the Values themselves.
    /// </summary>
    private void UpdatePropertyValues(TunableWhiteViewModelData model)
    {
        // Cool and warm AOC share a single range, taken from CctMinimumAoc and CctMaximumAoc.
        model.CoolAOC.Min = model.CctMinimumAoc;

        model.WarmAOC.Min = model.CctMinimumAoc;

        model.CoolAOC.Max = model.CctMaximumAoc;

        model.WarmAOC.Max = model.CctMaximumAoc;

        ushort tcCoolest;
        ushort tcWarmest;

        // Both physical limits must parse from their string form as ushort, or none of the four Tc
        // ranges changes. For example, text "2700" and "6500" give Min 2700 and Max 6500, while
        // "-5" or "70000" fails the parse and keeps the old bounds.
        if (ushort.TryParse(model.TcPhysicalWarmest.Value.ToString(), out tcWarmest) == true)
        {
            if (ushort.TryParse(model.TcPhysicalCoolest.Value.ToString(), out tcCoolest) == true)
            {
                // Min always takes the warmest limit and Max the coolest, for PowerOnTc,
                // SystemFailureTc, TcCoolest and TcWarmest alike.
                model.PowerOnTc.Min = tcWarmest;
                model.PowerOnTc.Max = tcCoolest;

                model.SystemFailureTc.Min = tcWarmest;
                model.SystemFailureTc.Max = tcCoolest;

                model.TcCoolest.Min = tcWarmest;
                model.TcCoolest.Max = tcCoolest;

                model.TcWarmest.Min = tcWarmest;
                model.TcWarmest.Max = tcCoolest;
            }
        }
    }
}
