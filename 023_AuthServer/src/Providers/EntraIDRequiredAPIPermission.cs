/*
 * Describes one API permission an app registration must carry and checks a granted
 * RequiredResourceAccess list for it. It returns null when the permission is found, or a
 * newline-terminated message naming the missing permission.
 */
using Microsoft.Graph.Models;
using System.Collections.Generic;

namespace AuthServer.Providers {
	public class EntraIDRequiredAPIPermission {
		string AppId;
		string AppName;
		string ResourceAccessId;
		string AccessName;
		string Type;
		public bool IsCoveredByDirectoryReadAll;

		public EntraIDRequiredAPIPermission(string _AppName, string _AppId, string _AccessName, string _ResourceAccessId, string _Type, bool _bCoveredByDirectoryReadAll = false) {
			AppName = _AppName;
			AppId = _AppId;
			AccessName = _AccessName;
			ResourceAccessId = _ResourceAccessId;
			Type = _Type;
			IsCoveredByDirectoryReadAll = _bCoveredByDirectoryReadAll;
		}

		public string? IsPermissionListed(List<RequiredResourceAccess>? granted) {
			if (granted != null) {
				foreach (var item in granted) {
					if (item.ResourceAppId == AppId && item.ResourceAccess != null) {
						foreach (var p in item.ResourceAccess) {
							// A match needs the same ResourceAppId plus the lower-cased id and
							// type. ResourceAccessId and Type must therefore be stored in lower
							// case, e.g. "role" rather than "Role".
							if (ResourceAccessId.Equals(p.Id?.ToString().ToLower()) && Type.Equals(p.Type?.ToLower()))
								return null;
						}
					}
				}
			}

			// A type of role maps to Application and any other type to Delegated; a null list also
			// ends here.
			return $"API Permissions must include {AppName} {(Type.Equals("role", StringComparison.OrdinalIgnoreCase) ? "Application" : "Delegated")} permission for {AccessName}\n";
		}
	}
}
