/*
 * Shows a window whose table lists the active user records held by the ActiveUsers singleton.
 * AwakeFromNib builds the data source, attaches it to the table and arranges for it to detach when
 * the window closes. The data source keeps a cached reference to the singleton's record list under
 * a lock. It re-reads the list whenever one of four singleton events fires, moving that work to
 * the main thread. It then asks the controller to reapply the title and reload the table, whose
 * callbacks turn each column identifier into text or an icon.
 */
using System;

using Foundation;
using AppKit;
using ObjCRuntime;
using Proxy.Mono.Host.PhServer;
using System.Collections.Generic;

namespace Pha_Mac
{
    [Register ("ViewActiveUsersController")]
    public class ViewActiveUsersController : NSWindowController
    {
        /// <summary>
        /// Stays null unless set by the title constructor or SetTitle; each RefreshUI copies it
        /// onto the window.
        /// </summary>
        private string Title { get; set; }
        private ActiveUsersTableDataSource DataSource { get; set; }

        #region Designer outlets
        [Outlet]
        NSTableView tblActiveUsers { get; set; }

        /// <summary>
        /// Disposes the table outlet and clears it, so the table must not be used after this runs.
        /// </summary>
        void ReleaseDesignerOutlets ()
        {
            if (tblActiveUsers != null) {
                tblActiveUsers.Dispose();
                tblActiveUsers = null;
            }
        }
        #endregion

        #region Constructors
        public ViewActiveUsersController (NativeHandle handle) : base (handle)
        {
            Initialize ();
        }
        
        [Export ("initWithCoder:")]
        public ViewActiveUsersController (NSCoder coder) : base (coder)
        {
            Initialize ();
        }

        /// <summary>
        /// Loads the "ViewActiveUsers" nib and stores the title first, so the RefreshUI called from
        /// AwakeFromNib already shows it.
        /// </summary>
        public ViewActiveUsersController (String title) : base ("ViewActiveUsers")
        {
            this.Title = title;
            Initialize ();
        }
        
        void Initialize ()
        {
        }
        #endregion

        /// <summary>
        /// The data source must exist before it is assigned and before RefreshUI reloads the table.
        /// The WillClose handler unsubscribes it, so the singleton stops calling into a closed
        /// window.
        /// </summary>
        public override void AwakeFromNib()
        {
            this.Window.CollectionBehavior = NSWindowCollectionBehavior.CanJoinAllSpaces;
            this.DataSource = new ActiveUsersTableDataSource(this);
            this.Window.WillClose += (sender, e) =>
            {
                DataSource.Uninitialize();
            };
            tblActiveUsers.DataSource = DataSource;
            RefreshUI();
        }

		/// <summary>
		/// The cast throws if the window loaded from the nib is not a ViewActiveUsers.
		/// </summary>
		public new ViewActiveUsers Window
		{
			get { return (ViewActiveUsers)base.Window; }
		}
		
		public void SetTitle(String title)
		{
			this.Title = title;
            RefreshUI();
		}
		
        /// <summary>
        /// Touches AppKit objects, so it must run on the main thread; the data source marshals its
        /// calls there.
        /// </summary>
        public void RefreshUI()
        {
            Window.Title = Title;
			tblActiveUsers.ReloadData();
        }

        #region TableDataSource
		internal class ActiveUsersTableDataSource : NSTableViewDataSource
		{
			#region Private methods
            private ViewActiveUsersController Controller { get; set; }
            private object cachedRecordsLock = new object();
            /// <summary>
            /// Null until the first CacheRecords call. Only the reference is replaced here; the
            /// list itself is never changed.
            /// </summary>
            private List<ActiveUserRecord> cachedRecords;
		    private NSImage viewOnlyImg;
		    private NSImage remoteControlImg;
		    private NSImage remoteTerminalImg;

			public ActiveUsersTableDataSource(ViewActiveUsersController controller)
			{
				Controller = controller;
                CacheRecords();
				// These subscriptions keep this object reachable from the singleton until
				// Uninitialize removes them.
				ActiveUsers.Instance.ActiveUserAdded += RefreshRecords;
			    ActiveUsers.Instance.ActiveUserRemoved += RefreshRecords;
				ActiveUsers.Instance.ActiveUserChanged += RefreshRecords;
                ActiveUsers.Instance.RecordsChanged += RefreshRecords;

			    viewOnlyImg = NSImage.ImageNamed("view_only.png");
			    remoteControlImg = NSImage.ImageNamed("remote_control.png");
			    remoteTerminalImg = NSImage.ImageNamed("remote_terminal.png");
			}

			public void Uninitialize()
			{
				ActiveUsers.Instance.ActiveUserAdded -= RefreshRecords;
				ActiveUsers.Instance.ActiveUserRemoved -= RefreshRecords;
				ActiveUsers.Instance.ActiveUserChanged -= RefreshRecords;
                ActiveUsers.Instance.RecordsChanged -= RefreshRecords;
			}
			
			/// <summary>
			/// Two overloads are needed because the events carry different argument types but all
			/// trigger the same refresh.
			/// </summary>
			private void RefreshRecords(object sender, EventArgs e)
			{
                RefreshRecords();
			}

            private void RefreshRecords(object sender, ActiveUserEventArgs e)
            {
                RefreshRecords();
            }

		    private void RefreshRecords()
		    {
                // Singleton events may be raised on any thread, so the re-cache and table reload
                // are run on the main thread.
                if (!NSThread.Current.IsMainThread)
                {
                    this.InvokeOnMainThread(() =>
                    {
                        CacheRecords();
                        RefreshUI();
                    });
                }
                else
                {
                    CacheRecords();
                    RefreshUI();
                }
		    }

            private void RefreshUI()
            {
                Controller.RefreshUI();
            }

            private void CacheRecords()
            {
                lock (cachedRecordsLock)
                {
                    cachedRecords = ActiveUsers.Instance.Records;
                }
            }
            
            private List<ActiveUserRecord> Records
            {
                get
                {
                    // C# lock is reentrant, so calling CacheRecords while holding the same lock
                    // cannot deadlock.
                    lock (cachedRecordsLock)
                    {
                        if (cachedRecords == null)
                        {
                            CacheRecords();
                        }

                        return cachedRecords;
                    }
                }
            }
			#endregion

			#region NSTableViewDataSource methods
			public override nint GetRowCount(NSTableView tableView)
			{
				return Records.Count;
			}

			public override NSObject GetObjectValue(NSTableView tableView, NSTableColumn tableColumn, nint row)
			{
			    // Copies the reference once, so the count check and the indexing use the same list
			    // even if a refresh swaps it. For example, row 3 of a three-record list returns
			    // null.
			    var loadedRecords = Records;
			    if (row >= loadedRecords.Count)
			    {
			        return null;
			    }

			    string colName = tableColumn.Identifier.ToString();
			    ActiveUserRecord record = loadedRecords[(int)row];
                switch (colName)
                {
                    case "AUSER_IDENTITY":
                        return (NSString)record.AuthenticatedName;
                    case "AUSER_RC_ACCESS":
                        // Bit 2 is tested before bit 1, so a value of 3 shows the remote control
                        // icon rather than the view-only one.
                        if (((int)record.ActiveServices & 2) != 0)
                        {
                            return remoteControlImg;
                        }
                        if (((int)record.ActiveServices & 1) != 0)
                        {
                            return viewOnlyImg;
                        }
                        break;
                    case "AUSER_RT_ACCESS":
                        if (((int)record.ActiveServices & 8) != 0)
                        {
                            return remoteTerminalImg;
                        }
                        break;
                    case "AUSER_ADDRESS":
                        return (NSString)record.Address;
                    case "AUSER_GATEWAY":
                        return (NSString)record.Gateway;
                    // Unknown columns get an empty string, while a flag column with no matching
                    // bit falls through to the null below and shows an empty cell.
                    default:
                        return new NSString("");
                }
                return null;
			}
			#endregion
		}
        #endregion
    }
}
