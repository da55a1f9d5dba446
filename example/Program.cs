// The start: does the host program's part, and no more. It creates the plug-in, its view
// model, data handler and script, joins them to the driver stand-in, and then carries out the
// commands it reads from standard input, one a line (see README.md).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using DeviceLayerInterface.FeatureProperties;
using Driver;
using FeatureGenerics.DataHandler;
using FeatureGenerics.ViewModel;
using FeatureTunableWhite;
using NetworkLayout;
using Utility.EEPROM.TunableWhite;

namespace TunableWhiteExample
{
    /// <summary>
    /// Holds one plug-in and one view model, handler and simulated driver for the whole run, so
    /// every command acts on the same model and driver state that the earlier commands left behind.
    /// </summary>
    public class Program
    {
        #region >> Fields
        /// <summary>
        /// The driver and both network nodes are given this same address, so the script's
        /// memory-bank requests reach the driver.
        /// </summary>
        private const int DriverAddress = 1;

        private readonly FeatureTunableWhite.FeatureTunableWhite _plugin = new FeatureTunableWhite.FeatureTunableWhite();
        private readonly FeatureViewModel _model;
        private readonly FeatureDataHandlerBase _handler;
        private readonly SimulatedDriver _driver;
        private readonly string _driverFile;
        /// <summary>
        /// The handler reports failures through ErrorMessageRaised, so read and write clear this
        /// flag before calling it and check it afterwards to learn whether anything failed.
        /// </summary>
        private bool _errorRaised;
        #endregion

        #region >> Constructors
        private Program(string driverFile)
        {
            _driverFile = driverFile;
            // A named file that does not exist yet still gives an empty driver, and the first
            // write command creates that file.
            _driver = driverFile != null && File.Exists(driverFile)
                ? SimulatedDriver.Load(driverFile, DriverAddress)
                : new SimulatedDriver(DriverAddress);
            // A new driver, or a file with no lines, has no banks, so both tunable-white banks are
            // created zero-filled at their set lengths; a file that holds any bank gets no extra
            // banks.
            if (_driver.Banks.Count == 0)
            {
                _driver.Banks[TunableWhiteMembankConstants.TwMemBank0] = new byte[TunableWhiteMembankConstants.TwMemBank0Length];
                _driver.Banks[TunableWhiteMembankConstants.TwMemBank1] = new byte[TunableWhiteMembankConstants.TwMemBank1Length];
            }

            _model = _plugin.GetViewModel(1);
            _handler = _plugin.GetDataHandler(_model);
            // The simulated driver is passed as the communication manager, so the script's bank
            // requests go straight to its byte arrays.
            _handler.Script = _plugin.GetScript("TunableWhiteId", _driver);
            _handler.ReadNode = new NetworkNode(DriverAddress);
            _handler.WriteNode = new NetworkNode(DriverAddress);
            // Prints the message, and the detail only when one is given, and marks the current
            // command as failed.
            _handler.ErrorMessageRaised += (message, detail) =>
            {
                _errorRaised = true;
                Console.WriteLine("error: " + message + (detail == null ? string.Empty : " " + detail));
            };
        }
        #endregion

        #region >> Methods
        /// <summary>
        /// The optional argument names the driver's memory file.
        /// </summary>
        public static void Main(string[] args)
        {
            // Without an argument there is no file: the driver starts empty and write never saves.
            var program = new Program(args.Length > 0 ? args[0] : null);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                // Blank lines and lines whose first word starts with # are skipped without being
                // echoed.
                if (words.Length == 0 || words[0].StartsWith("#"))
                {
                    continue;
                }
                Console.WriteLine("> " + line.Trim());
                // A bad command line raises here and is printed without ending the loop: a missing
                // word gives an index exception, an unknown parameter name a key exception, and
                // text that does not convert a format exception.
                try
                {
                    program.Execute(words);
                }
                catch (Exception exception)
                {
                    Console.WriteLine(exception.GetType().Name + ": " + exception.Message);
                }
            }
        }

        private void Execute(string[] words)
        {
            switch (words[0])
            {
                case "props":
                    // A new properties object is built on each call, so any property this command
                    // does not name stays null.
                    var properties = new PropertiesTunableWhite();
                    foreach (var pair in words.Skip(1).Select(word => word.Split('=')))
                    {
                        var property = typeof(PropertiesTunableWhite).GetProperty(pair[0]);
                        // The properties are nullable, so values are converted to the underlying
                        // type: "CoolX=3000" sets CoolX to the ushort 3000. A word without '='
                        // fails on pair[1].
                        property.SetValue(properties, Convert.ChangeType(pair[1], Nullable.GetUnderlyingType(property.PropertyType), CultureInfo.InvariantCulture));
                    }
                    _plugin.InitializeViewModel(properties, _model);
                    Show();
                    break;
                case "set":
                    // Value is looked up on the parameter's runtime type, so the text is converted
                    // to that parameter's own value type. It is neither validated nor clipped
                    // until validate or clip is run.
                    var value = _model.Parameters[words[1]].GetType().GetProperty("Value");
                    value.SetValue(_model.Parameters[words[1]], Convert.ChangeType(words[2], value.PropertyType, CultureInfo.InvariantCulture));
                    Show();
                    break;
                case "show":
                    Show();
                    break;
                case "report":
                    Report(_model.Serialize(), string.Empty);
                    break;
                case "validate":
                    _model.Validate();
                    ShowInvalid();
                    break;
                case "clip":
                    _model.Clip();
                    ShowInvalid();
                    break;
                case "read":
                    _errorRaised = false;
                    // The read fills a clone rather than the model. The model is compared and then
                    // overwritten only when no error was raised, so a failed read leaves it as it
                    // was.
                    _handler.TempModel = (FeatureViewModel)_model.Clone();
                    _handler.ReadConfiguration();
                    if (!_errorRaised)
                    {
                        Console.WriteLine("model equals driver: " + _model.EqualsViewModelFromDevice(_handler.TempModel, true, true));
                        _model.Copy(_handler.TempModel);
                        Show();
                    }
                    break;
                case "write":
                    _errorRaised = false;
                    _handler.WriteConfiguration();
                    // The driver's banks are saved to the file after each write, whatever its
                    // outcome.
                    if (_driverFile != null)
                    {
                        _driver.Save(_driverFile);
                    }
                    Console.WriteLine(_errorRaised ? "not written" : "written");
                    break;
                case "save":
                    var data = ((IFileDataHandler)_handler).GetFeatureData(true);
                    // With no items there is nothing to write, so no file is created.
                    if (data.ItemData.Count == 0)
                    {
                        Console.WriteLine("not saved");
                        break;
                    }
                    ConfigurationFile.Save(data, words[1]);
                    Console.WriteLine("saved to " + words[1]);
                    break;
                case "load":
                    // SetFeatureData returns a model built from the file, and its parameters are
                    // copied into the model the handler uses.
                    _model.Copy(((IFileDataHandler)_handler).SetFeatureData(ConfigurationFile.Load(words[1], _model), true, true));
                    Show();
                    break;
                default:
                    Console.WriteLine("commands: props Name=Value ..., set Name Value, show, report, validate, clip, read, write, save FILE, load FILE");
                    break;
            }
        }

        private void Show()
        {
            // The duty-cycle container has no single Value, Min or Max, so it is left out of the
            // table and printed afterwards as pairs.
            foreach (var parameter in _model.Parameters.Values.Where(parameter => !(parameter is ContainerParameter<DutyCyclesParameter>)))
            {
                var type = parameter.GetType();
                // Each parameter prints as its name padded to 20 characters, its value
                // right-aligned in 6, then its limits, status and message.
                Console.WriteLine("{0,-20} {1,6}  [{2}..{3}]  {4} {5}", parameter.Name, type.GetProperty("Value").GetValue(parameter),
                    type.GetProperty("Min").GetValue(parameter), type.GetProperty("Max").GetValue(parameter), parameter.Status, parameter.StatusMessage);
            }
            var points = ((ContainerParameter<DutyCyclesParameter>)_model.Parameters[Utility.FeatureSet.TunableWhite.DutyCycles]).Parameters;
            // Each point prints as duty cycle/deci-mirek, for example "50/3000".
            Console.WriteLine("DutyCycles (duty cycle %/deci-mirek): " + string.Join(" ", points.Select(point => point.DutyCycle.Value + "/" + point.Mirek.Value)));
        }

        private void ShowInvalid()
        {
            var invalid = _model.Parameters.Values.Where(parameter => !parameter.IsValid).ToList();
            // Newlines inside a status message are replaced with "; " so that each invalid
            // parameter stays on one line.
            Console.WriteLine(invalid.Count == 0 ? "all valid" : string.Join(Environment.NewLine,
                invalid.Select(parameter => parameter.Name + ": " + parameter.Status + " " + parameter.StatusMessage.Replace(Environment.NewLine, "; "))));
        }

        /// <summary>
        /// Walks the serialized tree depth-first, adding two spaces of indent per level. The value
        /// and unit are printed only when the value is not empty.
        /// </summary>
        private static void Report(SerializedFeatureItemData item, string indent)
        {
            Console.WriteLine(indent + item.ReadableName + (string.IsNullOrEmpty(item.Value) ? string.Empty : " = " + item.Value + " " + item.Unit));
            item.ItemValues.ForEach(child => Report(child, indent + "  "));
        }
        #endregion
    }
}
