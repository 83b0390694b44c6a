/*
 * Wraps a vendor device node as an editable password entry. Hostname, location and address are
 * read from the node, and the password starts as the node's effective admin password. Each real
 * change re-notifies the strength, dirty and valid properties and fires PasswordChanged.
 * DeviceFactory passes one shared evaluator to every Device it creates.
 */
using System;
using System.Net;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Password
{
    public class Device : WeViewModelBase, IDevice
    {
        private readonly IPasswordEvaluator m_passwordEvaluator;
        private string m_password;

        public Device(IVendorDeviceNode vendorDeviceNode, IPasswordEvaluator passwordEvaluator)
        {
            if (vendorDeviceNode == null)
                throw new ArgumentNullException("vendorDeviceNode");
            if (passwordEvaluator == null)
                throw new ArgumentNullException("passwordEvaluator");

            m_passwordEvaluator = passwordEvaluator;
            Model = vendorDeviceNode;
            // Seeding from the node leaves IsDirty false until the user edits, and no
            // PasswordChanged handler can be attached yet.
            Password = vendorDeviceNode.EffectiveAdminPassword;
        }

        public IVendorDeviceNode Model { get; private set; }
        public string Hostname { get { return Model.Hostname; } }
        public string Location { get { return Model.Location; } }
        public IPAddress IPAddress { get { return Model.IPAddress; } }

        public string Password
        {
            set
            {
                // An equal value returns early, so setting the same text raises no notifications
                // and no PasswordChanged.
                if (m_password != value)
                {
                    m_password = value;
                    // These properties are computed when read, so each needs its own notification
                    // when the backing text changes.
                    RaisePropertyChanged("PasswordStrength");
                    RaisePropertyChanged("IsDirty");
                    RaisePropertyChanged("IsValidPassword");
                    RaisePropertyChanged("Password");

                    var handler = PasswordChanged;
                    if (handler != null) handler();
                }
            }
            get { return m_password; }
        }
        /// <summary>
        /// The injected evaluator runs on every read; no result is cached.
        /// </summary>
        public PasswordStrength PasswordStrength { get { return m_passwordEvaluator.Examine(Password); } }

        public event Action PasswordChanged;

        /// <summary>
        /// Compares against the node's current value on each read, so typing the original password
        /// back makes the device clean again.
        /// </summary>
        public bool IsDirty { get { return Password != Model.EffectiveAdminPassword; } }
        /// <summary>
        /// Null and empty are invalid; whitespace counts as valid.
        /// </summary>
        public bool IsValidPassword { get { return !string.IsNullOrEmpty(Password); } }
    }

    public class DeviceFactory : IDeviceFactory
    {
        private readonly IPasswordEvaluator m_passwordEvaluator;
        public DeviceFactory(IPasswordEvaluator passwordEvaluator)
        {
            if (passwordEvaluator == null)
                throw new ArgumentNullException("passwordEvaluator");
            m_passwordEvaluator = passwordEvaluator;
        }
        public IDevice Create(IVendorDeviceNode vendorDeviceNode)
        {
            return new Device(vendorDeviceNode, m_passwordEvaluator);
        }
    }
}
