namespace Proxy.Entity.Common
{
    /// <summary>
    /// ProxySection object to store a UserMgmtActionResource
    /// </summary>
    public class ProxySection : ProxyWebBase
    {
        #region constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public ProxySection()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public ProxySection(string id, string parentId, string displayName, string controller, string controllerAction,
                            bool isActive, int displaySequence)
        {
            // Every property has a private setter, so a section cannot change after it is built.
            Id = id;
            ParentId = parentId;
            DisplayName = displayName;
            Controller = controller;
            ControllerAction = controllerAction;
            IsActive = isActive;
            DisplaySequence = displaySequence;
        }

        #endregion constructor

        #region public properties

        /// <summary>
        /// The id of the element
        /// </summary>
        public string Id { get; private set; }

        /// <summary>
        /// Parent Id of the tab
        /// </summary>
        public string ParentId { get; private set; }

        /// <summary>
        /// Display Name of the element
        /// </summary>
        public string DisplayName { get; private set; }

        /// <summary>
        /// controller of the element
        /// </summary>
        public string Controller { get; private set; }

        /// <summary>
        /// controllerAction of the element
        /// </summary>
        public string ControllerAction { get; private set; }

        /// <summary>
        /// whether or not the element is active
        /// </summary>
        public bool IsActive { get; private set; }

        /// <summary>
        /// the sequence position of the element in the display
        /// </summary>
        public int DisplaySequence { get; private set; }

        #endregion public properties
    }
}
