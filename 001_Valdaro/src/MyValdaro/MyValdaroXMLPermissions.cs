using System.Collections.Generic;
using System.Xml.XPath;

namespace Valdaro.MyValdaro {
	/// <summary>
	/// The portal's list of access levels. Each element inside the document element is one
	/// permission, with the child elements displayString and value.
	/// </summary>
	public class MyValdaroXMLPermissions : IMyValdaroPermissions {

		List<IMyValdaroPermission> _permissions = new List<IMyValdaroPermission>();

		public MyValdaroXMLPermissions(XPathDocument document) {
			foreach (XPathNavigator element in document.CreateNavigator().Select("/*/*"))
				_permissions.Add(new Permission(MyValdaroXMLDataSource.Field(element, "displayString"), MyValdaroXMLDataSource.Field(element, "value")));
		}

		public IEnumerable<IMyValdaroPermission> Permissions {
			get {
				return _permissions;
			}
		}

		class Permission : IMyValdaroPermission {
			internal Permission(string displayString, string value) {
				DisplayString = displayString;
				Value = value;
			}

			public string DisplayString {
				get;
				private set;
			}

			public string Value {
				get;
				private set;
			}
		}
	}
}
