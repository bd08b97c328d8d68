/*
 * Shows a sheet for adding or editing a tag name and value, and checks the input before the sheet
 * closes. The parameterless constructor is for a new tag with an editable name. The three-argument
 * constructor locks the name and can also lock the value. AwakeFromNib connects the buttons and
 * fills the fields from Name and Value. OK validates the fields, stores any changes and ends the
 * sheet, and Cancel just ends it. After the sheet ends, the caller reads IsCanceled, IsChanged,
 * Name and Value.
 */
using System;
using AppKit;
using Foundation;
using ObjCRuntime;

namespace Pha_Mac
{
    public partial class EditTagController : NSWindowController
    {
        public EditTagController (NativeHandle handle) : base (handle)
		{
			Initialize ();
		}

		[Export("initWithCoder:")]
		public EditTagController (NSCoder coder) : base (coder)
		{
			Initialize ();
		}
		
		public EditTagController () : base ("EditTag")
		{
			NameIsReadOnly = false;
			Initialize ();
		}

		/// <summary>
		/// Editing mode: the name is always locked here, and valueReadOnly decides whether the
		/// value field is locked too.
		/// </summary>
		public EditTagController (string name, string value, bool valueReadOnly) : base("EditTag")
		{
			Name = name;
            Value = value;
			NameIsReadOnly = true;
			ValueIsReadOnly = valueReadOnly;
			Initialize ();
		}

		/// <summary>
		/// Starts canceled and unchanged, so closing without OK reports a cancel.
		/// </summary>
		void Initialize()
		{
			IsChanged = false;
			IsCanceled = true;
		}
		
		public override void AwakeFromNib ()
		{
			btnOk.Activated += HandleOk;
			btnCancel.Activated += HandleCancel;
			
			// In new-tag mode Name and Value are null, so the fields start empty.
			txtName.StringValue = Name ?? "";
			txtValue.StringValue = Value ?? "";
			
			if(NameIsReadOnly) {
				txtName.Enabled = false;
				Window.Title = "Edit Extension Tag".tr ();
			}
			
			if(ValueIsReadOnly) {
				txtValue.Enabled = false;
			}
		}
		    
        void HandleCancel (object sender, EventArgs e)
		{
			IsChanged = false;
			IsCanceled = true;
			Window.SheetParent.EndSheet (Window);
		}
		
		void HandleOk (object sender, EventArgs e)
		{
			// Checks run in order, and the first failure shows an alert and returns, leaving the
			// sheet open and the state untouched; for example, a 129-character name is rejected
			// here.
			if((txtName.StringValue.Length == 0) || 
			   (txtName.StringValue.Length > 128))
			{
				HostSettingsController.Alert (Window, "'Tag Name' cannot be empty or longer than 128 characters.");
				return;
			}
			
			if(txtValue.StringValue.Length > 1024)
			{
				HostSettingsController.Alert (Window, "'Tag Value' cannot be longer than 1024 characters.");
				return;
			}
			
			// The prefix test lowercases the name first, so "PRXa" and "Prx_1" are rejected.
			if(((txtName.StringValue == "*")) || 
			   (txtName.StringValue.ToLower().StartsWith("prx")))
			{
				HostSettingsController.Alert (Window, "'Tag Name' cannot be '*' or begin with 'Prx'.");
				return;
			}
				
			// The pattern also matches an empty string, but the length check has already rejected
			// empty names.
			if(!IsProperTagNameFormat(txtName.StringValue))
			{
				HostSettingsController.Alert (Window, "'Tag Name' can only contain alphanumerics or '_' characters only.");
				return;
			}

			if(txtName.StringValue != Name) 
			{
				Name = txtName.StringValue;
				IsChanged = true;
			}
			
			// When Value is null, even an empty field differs from it, so IsChanged becomes true.
			if(txtValue.StringValue != Value) 
			{
				Value = txtValue.StringValue;
				IsChanged = true;
			}
			
			IsCanceled = false;
			
			Window.SheetParent.EndSheet (Window);
		}

		public static bool IsProperTagNameFormat(string strToCheck)
		{
			System.Text.RegularExpressions.Regex objAlphaNumericPattern = new System.Text.RegularExpressions.Regex("^[a-zA-Z0-9_]*$");
			return objAlphaNumericPattern.IsMatch(strToCheck );
		}
		
		public string Name { get; private set; }
        
		public string Value { get; private set; }
        
		public bool IsChanged { get; private set; }

		public bool IsCanceled { get; private set; }

		public bool NameIsReadOnly { get; private set; }
		
		public bool ValueIsReadOnly { get; private set; }

		/// <summary>
		/// The cast throws if the window loaded from the nib is not an EditTag.
		/// </summary>
		new public EditTag Window
		{
	 		get { return (EditTag)base.Window; }
		}
    }
}
