// The host's file format for a feature's saved data: a DataSet XML file with its schema, one
// table an item, each table named after its item, so that column types are kept.
using System.Data;
using FeatureGenerics.DataHandler;
using FeatureGenerics.ViewModel;

namespace TunableWhiteExample
{
    public static class ConfigurationFile
    {
        public static void Save(FeatureData data, string path)
        {
            var dataSet = new DataSet(data.FeatureId);
            foreach (var item in data.ItemData.Values)
            {
                item.FeatureData.TableName = item.ItemName;
                dataSet.Tables.Add(item.FeatureData);
            }
            dataSet.WriteXml(path, XmlWriteMode.WriteSchema);
        }

        /// <summary>
        /// The feature data of the file, for the feature of model.
        /// </summary>
        public static FeatureData Load(string path, FeatureViewModel model)
        {
            var dataSet = new DataSet();
            dataSet.ReadXml(path, XmlReadMode.ReadSchema);
            var data = new FeatureData(model.FeatureId, model.FeatureIdExtension, model.FeatureVersion);
            foreach (DataTable table in dataSet.Tables)
            {
                data.ItemData.Add(table.TableName, new FeatureItemData { ItemName = table.TableName, FeatureData = table });
            }
            return data;
        }
    }
}
