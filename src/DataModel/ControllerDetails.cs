namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    /// <summary>
    /// Details of the Controller.
    /// </summary>
    public class ControllerDetails
    {
        /// <summary>
        /// Gets or sets version of Protocol the controller support.
        /// </summary>
        public int ProtocolVersion { get; set; }

        /// <summary>
        /// Gets or sets sType of controller.
        /// </summary>
        public ControllerType ControllerType { get; set; }

        /// <summary>
        /// Gets or sets traff version.
        /// </summary>
        public int TraffVersion { get; set; }

        /// <summary>
        /// Gets or sets serial Port enquiry of controller.
        /// </summary>
        public int SerialNumber { get; set; }

        /// <summary>
        /// Gets or sets unique firmware version number on the controller.
        /// </summary>
        public int VersionNumber { get; set; }

        /// <summary>
        /// Gets or sets number of additional binary modules in the controller.
        /// </summary>
        public int numberOfModules { get; set; }

        /// <summary>
        /// Gets or sets source code revision, patch number or maintenance number is a string.
        /// </summary>
        public string sModuleOrRevision { get; set; }

        /// <summary>
        /// Gets or sets unique identifier for additional softwarre component in the controller.
        /// </summary>
        public int binaryModule { get; set; }

        /// <summary>
        /// Gets or sets controller serial number in readable string.
        /// </summary>
        public string sSerialNumber { get; set; }

        /// <summary>
        /// Gets or sets traff build number.
        /// </summary>
        public int TraffBuildNumber { get; set; }

        /// <summary>
        /// Gets or sets unique firmware version number on the controller.
        /// </summary>
        public int iSoftwareVersion { get; set; }

        /// <summary>
        /// Gets or sets controller serial number in readable string.
        /// </summary>
        public string sSoftwareVersion { get; set; }
    }
}
