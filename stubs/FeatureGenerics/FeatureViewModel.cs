// Stand-in for the host's FeatureGenerics library: the base of every feature's view model. It
// keeps the parameters by name, turns each parameter's change into PropertyChanged with that
// name, and walks the parameters to copy, compare, validate, clip and report.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using FeatureGenerics.Validator;

namespace FeatureGenerics.ViewModel
{
    public abstract class FeatureViewModel : INotifyPropertyChanged
    {
        #region >> Constructors
        /// <summary>
        /// Leaves Parameters empty: the derived class calls InitializeParameterDictionary.
        /// </summary>
        protected FeatureViewModel(string featureId, string readableName, int featureVersion, int? featureIdExtension)
        {
            this.FeatureId = featureId;
            this.ReadableName = readableName;
            this.FeatureVersion = featureVersion;
            this.FeatureIdExtension = featureIdExtension;
        }
        #endregion

        #region >> Events
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised when the whole model has been replaced, as by Copy.
        /// </summary>
        public event EventHandler ViewModelReplaced;
        #endregion

        #region >> Properties
        public string FeatureId { get; }
        public string ReadableName { get; }
        public int FeatureVersion { get; }
        public int? FeatureIdExtension { get; }
        public Dictionary<string, Parameter> Parameters { get; set; } = new Dictionary<string, Parameter>();
        public bool HasEnabled { get; set; }
        public ViewModelValidator.ValidateModel ValidateModelDelegate { get; set; }
        public ViewModelValidator.CorrectModel CorrectModelDelegate { get; set; }

        /// <summary>
        /// False between SuspendEvents and ResumeEvents; handlers that set other parameters
        /// check it.
        /// </summary>
        public bool FireEvents { get; private set; } = true;

        public bool IsValid => Parameters.Values.All(parameter => parameter.IsValid);
        #endregion

        #region >> Methods
        public abstract void InitializeParameterDictionary();
        public abstract object Clone();

        public virtual void SubscribeEvents()
        {
            foreach (var parameter in Parameters.Values)
            {
                parameter.ParameterChanged += OnParameterChanged;
            }
        }

        public virtual void UnsubscribeEvents()
        {
            foreach (var parameter in Parameters.Values)
            {
                parameter.ParameterChanged -= OnParameterChanged;
            }
        }

        public void SuspendEvents()
        {
            FireEvents = false;
        }

        public void ResumeEvents()
        {
            FireEvents = true;
        }

        /// <summary>
        /// Tells the subscribers that the model has been replaced; the flag is the host's and
        /// does not change what is raised.
        /// </summary>
        public void InvokeViewModelChanged(bool enabledChanged)
        {
            ViewModelReplaced?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Copies every parameter from the parameter of the same name in model.
        /// </summary>
        public virtual void Copy(FeatureViewModel model)
        {
            foreach (var pair in Parameters)
            {
                pair.Value.Copy(model.Parameters[pair.Key]);
            }
        }

        public virtual bool EqualsViewModelFromDevice(FeatureViewModel other, bool compareEnable, bool compareConfiguration)
        {
            return EqualsWithParams(other, compareEnable, compareConfiguration);
        }

        /// <summary>
        /// compareEnable compares HasEnabled; compareConfiguration compares every parameter with
        /// the other model's parameter of the same name.
        /// </summary>
        protected bool EqualsWithParams(FeatureViewModel other, bool compareEnable, bool compareConfiguration)
        {
            if (compareEnable && HasEnabled != other.HasEnabled)
            {
                return false;
            }
            return !compareConfiguration || Parameters.All(pair =>
                other.Parameters.TryGetValue(pair.Key, out var parameter) && pair.Value.Equals(parameter));
        }

        /// <summary>
        /// Each parameter against its limits, then the feature's own rules.
        /// </summary>
        public void Validate()
        {
            foreach (var parameter in Parameters.Values)
            {
                parameter.Validate();
            }
            ValidateModelDelegate?.Invoke(this);
        }

        /// <summary>
        /// Each parameter into its limits, then the feature's own correction.
        /// </summary>
        public void Clip()
        {
            foreach (var parameter in Parameters.Values)
            {
                parameter.Clip();
            }
            CorrectModelDelegate?.Invoke(this);
        }

        public SerializedFeatureItemData Serialize()
        {
            return new SerializedFeatureItemData(ReadableName, string.Empty, string.Empty,
                Parameters.Values.Select(parameter => parameter.Serialize()).ToList());
        }

        private void OnParameterChanged(object sender, ParameterChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(((Parameter)sender).Name));
        }
        #endregion
    }
}

namespace FeatureGenerics.Validator
{
    public static class ViewModelValidator
    {
        public delegate void ValidateModel(ViewModel.FeatureViewModel viewModel);

        public delegate void CorrectModel(ViewModel.FeatureViewModel viewModel);
    }
}
