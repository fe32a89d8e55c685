using System.Collections.Generic;
using System.ComponentModel;

namespace Teldetix
{
    /// <summary>
    /// Status of a field or model. A node shows the most severe of its own status and its sub
    /// statuses; changes propagate to the parents.
    /// </summary>
    public class DataStatus : NotifyPropertyChangedClass
    {
        /// <summary>
        /// Ordered by severity; the first four are fine states.
        /// </summary>
        public enum StatusTypes
        {
            None = 0,
            Ok,
            Notice,
            Success,
            Warning,
            Error
        }

        #region private_fields

        private readonly List<DataStatus> _subStatuses = new List<DataStatus>();

        private StatusTypes _ownStatus;

        private StatusTypes? _assignedStatus;

        private bool _approved;

        private StatusTypes _status;

        private string _message;

        #endregion private_fields

        #region public_properties

        /// <summary>
        /// A value assigned to a node with sub statuses is shown until a sub status changes.
        /// </summary>
        public StatusTypes Status
        {
            get { return _status; }
            set
            {
                if (_subStatuses.Count > 0)
                {
                    _assignedStatus = value;
                    _approved = false;
                }
                else if (_ownStatus != value)
                {
                    _ownStatus = value;
                    _approved = false;
                }
                Update();
            }
        }

        public string Message
        {
            get { return _message; }
            set
            {
                if (_message == value)
                {
                    return;
                }
                _message = value;
                NotifyPropertyChanged("Message");
            }
        }

        #endregion public_properties

        #region public_methods

        public void AddSubStatus(DataStatus subStatus)
        {
            if (_subStatuses.Contains(subStatus))
            {
                return;
            }
            _subStatuses.Add(subStatus);
            subStatus.PropertyChanged += SubStatus_PropertyChanged;
            Update();
        }

        public void RemoveSubStatus(DataStatus subStatus)
        {
            if (!_subStatuses.Remove(subStatus))
            {
                return;
            }
            subStatus.PropertyChanged -= SubStatus_PropertyChanged;
            Update();
        }

        /// <summary>
        /// Accepts the warnings of the whole subtree. A warning shows again once the status that
        /// carries it changes; errors stay.
        /// </summary>
        public void Approve()
        {
            foreach (var subStatus in _subStatuses.ToArray())
            {
                subStatus.Approve();
            }
            _approved = true;
            Update();
        }

        #endregion public_methods

        #region private_methods

        private void SubStatus_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "Status")
            {
                return;
            }
            _assignedStatus = null;
            Update();
        }

        /// <summary>
        /// The approval covers only this node's own or assigned value; sub statuses carry their own
        /// approval, so a sub that is added later shows its warning.
        /// </summary>
        private StatusTypes Calculate()
        {
            var status = _assignedStatus ?? _ownStatus;
            if (_approved && status == StatusTypes.Warning)
            {
                status = StatusTypes.Ok;
            }
            if (_assignedStatus.HasValue)
            {
                return status;
            }
            foreach (var subStatus in _subStatuses)
            {
                if (subStatus.Status > status)
                {
                    status = subStatus.Status;
                }
            }
            return status;
        }

        private void Update()
        {
            var status = Calculate();
            if (status == _status)
            {
                return;
            }
            _status = status;
            if (status < StatusTypes.Error)
            {
                Message = null;
            }
            NotifyPropertyChanged("Status");
        }

        #endregion private_methods
    }
}
