/*
 * Maps numeric ids to native function pointers and to managed types, and back, for the ObjCRuntime
 * bridge through the IManagedRegistrar interface. A function lookup goes down three levels of
 * switch: the hundreds digit of the id picks a range method, the tens digit picks a leaf method
 * covering at most ten ids, and the leaf resolves the symbol. Type ids 0 to 39 are kept in two
 * parallel tables, LookupType and LookupTypeId, that must agree id for id. ConstructNSObject wraps
 * an existing native handle in a new instance of one of the listed types. Nothing here holds
 * state, so every call depends only on its arguments.
 */
#pragma warning disable CA1416
#pragma warning disable CS0169

#nullable disable
#nullable enable

#pragma warning disable CA1416

#pragma warning disable CS0169

using Foundation;
using ObjCRuntime;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Versioning;
using UniformTypeIdentifiers;
#nullable enable

namespace ObjCRuntime {
	public sealed partial class __Registrar__ : IManagedRegistrar {
		/// <summary>
		/// Parameterless constructor; the instance has no fields, and each lookup below reads only
		/// fixed switch and if tables.
		/// </summary>
		public __Registrar__ () {}

		/// <summary>
		/// Picks the hundreds range with integer division, which truncates toward zero. For
		/// example, id 157 gives 157 / 100 = 1, so the call goes to the 100 to 199 method. Any
		/// quotient without its own case goes to the default, which shares the body of case 0. So a
		/// negative id such as -150 (quotient -1) and an id of 300 or more (quotient 3 and up) both
		/// land in the 0 to 99 branch.
		/// </summary>
		unsafe static nint LookupUnmanagedFunctionImpl (string symbol, int id)
		{
			switch (id / 100) {
			// Case 0 has no body of its own and falls into the default label, so ids 0 to 99 and
			// every unmatched quotient share one target.
			case 0: /* 0 - 99 */
			default: return LookupUnmanagedFunction_2_3__0_99__ (symbol, id);
			case 1: /* 100 - 199 */ return LookupUnmanagedFunction_2_3__100_199__ (symbol, id);
			case 2: /* 200 - 260 */ return LookupUnmanagedFunction_2_3__200_260__ (symbol, id);
			}
		}

		/// <summary>
		/// Splits ids 0 to 99 by their tens digit. For example, id 47 gives 47 / 10 = 4, which goes
		/// to the 40 to 49 leaf. An id that reached here only through the outer default, such as
		/// 350 (quotient 35), matches no case and takes the default, the 0 to 9 leaf.
		/// </summary>
		static nint LookupUnmanagedFunction_2_3__0_99__ (string symbol, int id)
		{
			switch (id / 10) {
			case 0: /* 0 - 9 */
			default: return LookupUnmanagedFunction_3_3__0_9__ (symbol, id);
			case 1: /* 10 - 19 */ return LookupUnmanagedFunction_3_3__10_19__ (symbol, id);
			case 2: /* 20 - 29 */ return LookupUnmanagedFunction_3_3__20_29__ (symbol, id);
			case 3: /* 30 - 39 */ return LookupUnmanagedFunction_3_3__30_39__ (symbol, id);
			case 4: /* 40 - 49 */ return LookupUnmanagedFunction_3_3__40_49__ (symbol, id);
			case 5: /* 50 - 59 */ return LookupUnmanagedFunction_3_3__50_59__ (symbol, id);
			case 6: /* 60 - 69 */ return LookupUnmanagedFunction_3_3__60_69__ (symbol, id);
			case 7: /* 70 - 79 */ return LookupUnmanagedFunction_3_3__70_79__ (symbol, id);
			case 8: /* 80 - 89 */ return LookupUnmanagedFunction_3_3__80_89__ (symbol, id);
			case 9: /* 90 - 99 */ return LookupUnmanagedFunction_3_3__90_99__ (symbol, id);
			}
		}

		static nint LookupUnmanagedFunction_2_3__100_199__ (string symbol, int id)
		{
			// The id is converted to uint before 100 is subtracted, then back to int and divided
			// by ten. For example, id 157 gives 57, then 5, so the call goes to the 150 to 159
			// leaf. This method is only reached when id / 100 is 1, so the difference is always 0
			// to 99 and cases 0 to 9 cover every input.
			switch ((int)(((uint) id) - 100) / 10) {
			case 0: /* 100 - 109 */
			default: return LookupUnmanagedFunction_3_3__100_109__ (symbol, id);
			case 1: /* 110 - 119 */ return LookupUnmanagedFunction_3_3__110_119__ (symbol, id);
			case 2: /* 120 - 129 */ return LookupUnmanagedFunction_3_3__120_129__ (symbol, id);
			case 3: /* 130 - 139 */ return LookupUnmanagedFunction_3_3__130_139__ (symbol, id);
			case 4: /* 140 - 149 */ return LookupUnmanagedFunction_3_3__140_149__ (symbol, id);
			case 5: /* 150 - 159 */ return LookupUnmanagedFunction_3_3__150_159__ (symbol, id);
			case 6: /* 160 - 169 */ return LookupUnmanagedFunction_3_3__160_169__ (symbol, id);
			case 7: /* 170 - 179 */ return LookupUnmanagedFunction_3_3__170_179__ (symbol, id);
			case 8: /* 180 - 189 */ return LookupUnmanagedFunction_3_3__180_189__ (symbol, id);
			case 9: /* 190 - 199 */ return LookupUnmanagedFunction_3_3__190_199__ (symbol, id);
			}
		}

		static nint LookupUnmanagedFunction_2_3__200_260__ (string symbol, int id)
		{
			// Uses the same offset arithmetic from 200. For example, id 243 gives 43, then 4, so
			// the call goes to the 240 to 249 leaf. Ids 260 to 269 give quotient 6 and reach the
			// 260 leaf. Ids 270 to 299 give quotients 7 to 9, which match no case, so they take
			// the default, the 200 to 209 leaf.
			switch ((int)(((uint) id) - 200) / 10) {
			case 0: /* 200 - 209 */
			default: return LookupUnmanagedFunction_3_3__200_209__ (symbol, id);
			case 1: /* 210 - 219 */ return LookupUnmanagedFunction_3_3__210_219__ (symbol, id);
			case 2: /* 220 - 229 */ return LookupUnmanagedFunction_3_3__220_229__ (symbol, id);
			case 3: /* 230 - 239 */ return LookupUnmanagedFunction_3_3__230_239__ (symbol, id);
			case 4: /* 240 - 249 */ return LookupUnmanagedFunction_3_3__240_249__ (symbol, id);
			case 5: /* 250 - 259 */ return LookupUnmanagedFunction_3_3__250_259__ (symbol, id);
			case 6: /* 260 - 269 */ return LookupUnmanagedFunction_3_3__260_260__ (symbol, id);
			}
		}

		/// <summary>
		/// Interface entry point for function lookups; it forwards both arguments unchanged to the
		/// static dispatcher, and all range logic lives there.
		/// </summary>
		nint IManagedRegistrar.LookupUnmanagedFunction (string symbol, int id)
		{
			return LookupUnmanagedFunctionImpl (symbol, id);
		}

		/// <summary>
		/// Returns the managed type handle for a type id. Each id here must name the same type that
		/// LookupTypeId returns that id for; for example, 22 maps to ProxyDataProvider in both
		/// tables. When adding a type, append it to both tables with the same id.
		/// </summary>
		System.RuntimeTypeHandle IManagedRegistrar.LookupType (uint id)
		{
			switch (id) {
			// Case 0 shares the default body, so an id with no entry, such as 40 or uint.MaxValue,
			// returns the handle of type 0 instead of failing.
			case 0:
			default: return typeof (Proxy.Mono.Common.PrxClipboard.ClipboardAlerts).TypeHandle;
			case 1: return typeof (global::Pha_Mac.AboutDialog).TypeHandle;
			case 2: return typeof (global::Pha_Mac.AboutDialogController).TypeHandle;
			case 3: return typeof (global::Pha_Mac.AppUpdate).TypeHandle;
			case 4: return typeof (global::Pha_Mac.AskUserAsync).TypeHandle;
			case 5: return typeof (global::Pha_Mac.EditGateway).TypeHandle;
			case 6: return typeof (global::Pha_Mac.EditTag).TypeHandle;
			case 7: return typeof (global::Pha_Mac.EditTagController).TypeHandle;
			case 8: return typeof (global::Pha_Mac.GatewayCertificate).TypeHandle;
			case 9: return typeof (global::Pha_Mac.GatewayCertificateController).TypeHandle;
			case 10: return typeof (global::Pha_Mac.GatewayError).TypeHandle;
			case 11: return typeof (global::Pha_Mac.HostPINDialog).TypeHandle;
			case 12: return typeof (global::Pha_Mac.HostPINDialogController).TypeHandle;
			case 13: return typeof (global::Pha_Mac.HostSettings).TypeHandle;
			case 14: return typeof (global::Pha_Mac.MainWindow).TypeHandle;
			case 15: return typeof (global::Pha_Mac.MdmConfigurationWatcher).TypeHandle;
			case 16: return typeof (global::Pha_Mac.NSTextFieldExtended).TypeHandle;
			case 17: return typeof (global::Pha_Mac.PermissionToConnect).TypeHandle;
			case 18: return typeof (global::Pha_Mac.SelectContext).TypeHandle;
			case 19: return typeof (global::Pha_Mac.SelectContextController).TypeHandle;
			case 20: return typeof (global::Pha_Mac.ViewActiveUsers).TypeHandle;
			case 21: return typeof (global::Pha_Mac.ViewGateway).TypeHandle;
			case 22: return typeof (Proxy.Mono.Common.PrxClipboard.ProxyDataProvider).TypeHandle;
			case 23: return typeof (global::Pha_Mac.AppController).TypeHandle;
			case 24: return typeof (global::Pha_Mac.AppDelegate).TypeHandle;
			case 25: return typeof (global::Pha_Mac.AppUpdateController).TypeHandle;
			case 26: return typeof (global::Pha_Mac.AskUserAsyncController).TypeHandle;
			case 27: return typeof (global::Pha_Mac.EditGatewayController).TypeHandle;
			case 28: return typeof (global::Pha_Mac.GatewayErrorController).TypeHandle;
			case 29: return typeof (global::Pha_Mac.HostSettingsController.ComboBoxDelegate).TypeHandle;
			case 30: return typeof (global::Pha_Mac.HostSettingsController.TagsTableDataSource).TypeHandle;
			case 31: return typeof (global::Pha_Mac.HostSettingsController.GatewaysTableDataSource).TypeHandle;
			case 32: return typeof (global::Pha_Mac.HostSettingsController).TypeHandle;
			case 33: return typeof (global::Pha_Mac.MainWindowController).TypeHandle;
			case 34: return typeof (global::Pha_Mac.PermissionToConnectController).TypeHandle;
			case 35: return typeof (global::Pha_Mac.ViewActiveUsersController.ActiveUsersTableDataSource).TypeHandle;
			case 36: return typeof (global::Pha_Mac.ViewActiveUsersController).TypeHandle;
			case 37: return typeof (global::Pha_Mac.ViewGatewayController.GatewayInfoTableDataSource).TypeHandle;
			case 38: return typeof (global::Pha_Mac.ViewGatewayController).TypeHandle;
			case 39: return typeof (global::Pha_Mac.HostSettingsController.TableViewDelegate).TypeHandle;
			}
		}

		/// <summary>
		/// Reverse of LookupType. It compares the handle against each known type in id order and
		/// returns the first match, which costs up to 40 equality checks for the last entry or a
		/// miss.
		/// </summary>
		uint IManagedRegistrar.LookupTypeId (System.RuntimeTypeHandle handle)
		{
			if (handle.Equals(typeof (Proxy.Mono.Common.PrxClipboard.ClipboardAlerts).TypeHandle)) return 0;
			if (handle.Equals(typeof (global::Pha_Mac.AboutDialog).TypeHandle)) return 1;
			if (handle.Equals(typeof (global::Pha_Mac.AboutDialogController).TypeHandle)) return 2;
			if (handle.Equals(typeof (global::Pha_Mac.AppUpdate).TypeHandle)) return 3;
			if (handle.Equals(typeof (global::Pha_Mac.AskUserAsync).TypeHandle)) return 4;
			if (handle.Equals(typeof (global::Pha_Mac.EditGateway).TypeHandle)) return 5;
			if (handle.Equals(typeof (global::Pha_Mac.EditTag).TypeHandle)) return 6;
			if (handle.Equals(typeof (global::Pha_Mac.EditTagController).TypeHandle)) return 7;
			if (handle.Equals(typeof (global::Pha_Mac.GatewayCertificate).TypeHandle)) return 8;
			if (handle.Equals(typeof (global::Pha_Mac.GatewayCertificateController).TypeHandle)) return 9;
			if (handle.Equals(typeof (global::Pha_Mac.GatewayError).TypeHandle)) return 10;
			if (handle.Equals(typeof (global::Pha_Mac.HostPINDialog).TypeHandle)) return 11;
			if (handle.Equals(typeof (global::Pha_Mac.HostPINDialogController).TypeHandle)) return 12;
			if (handle.Equals(typeof (global::Pha_Mac.HostSettings).TypeHandle)) return 13;
			if (handle.Equals(typeof (global::Pha_Mac.MainWindow).TypeHandle)) return 14;
			if (handle.Equals(typeof (global::Pha_Mac.MdmConfigurationWatcher).TypeHandle)) return 15;
			if (handle.Equals(typeof (global::Pha_Mac.NSTextFieldExtended).TypeHandle)) return 16;
			if (handle.Equals(typeof (global::Pha_Mac.PermissionToConnect).TypeHandle)) return 17;
			if (handle.Equals(typeof (global::Pha_Mac.SelectContext).TypeHandle)) return 18;
			if (handle.Equals(typeof (global::Pha_Mac.SelectContextController).TypeHandle)) return 19;
			if (handle.Equals(typeof (global::Pha_Mac.ViewActiveUsers).TypeHandle)) return 20;
			if (handle.Equals(typeof (global::Pha_Mac.ViewGateway).TypeHandle)) return 21;
			if (handle.Equals(typeof (Proxy.Mono.Common.PrxClipboard.ProxyDataProvider).TypeHandle)) return 22;
			if (handle.Equals(typeof (global::Pha_Mac.AppController).TypeHandle)) return 23;
			if (handle.Equals(typeof (global::Pha_Mac.AppDelegate).TypeHandle)) return 24;
			if (handle.Equals(typeof (global::Pha_Mac.AppUpdateController).TypeHandle)) return 25;
			if (handle.Equals(typeof (global::Pha_Mac.AskUserAsyncController).TypeHandle)) return 26;
			if (handle.Equals(typeof (global::Pha_Mac.EditGatewayController).TypeHandle)) return 27;
			if (handle.Equals(typeof (global::Pha_Mac.GatewayErrorController).TypeHandle)) return 28;
			if (handle.Equals(typeof (global::Pha_Mac.HostSettingsController.ComboBoxDelegate).TypeHandle)) return 29;
			if (handle.Equals(typeof (global::Pha_Mac.HostSettingsController.TagsTableDataSource).TypeHandle)) return 30;
			if (handle.Equals(typeof (global::Pha_Mac.HostSettingsController.GatewaysTableDataSource).TypeHandle)) return 31;
			if (handle.Equals(typeof (global::Pha_Mac.HostSettingsController).TypeHandle)) return 32;
			if (handle.Equals(typeof (global::Pha_Mac.MainWindowController).TypeHandle)) return 33;
			if (handle.Equals(typeof (global::Pha_Mac.PermissionToConnectController).TypeHandle)) return 34;
			if (handle.Equals(typeof (global::Pha_Mac.ViewActiveUsersController.ActiveUsersTableDataSource).TypeHandle)) return 35;
			if (handle.Equals(typeof (global::Pha_Mac.ViewActiveUsersController).TypeHandle)) return 36;
			if (handle.Equals(typeof (global::Pha_Mac.ViewGatewayController.GatewayInfoTableDataSource).TypeHandle)) return 37;
			if (handle.Equals(typeof (global::Pha_Mac.ViewGatewayController).TypeHandle)) return 38;
			if (handle.Equals(typeof (global::Pha_Mac.HostSettingsController.TableViewDelegate).TypeHandle)) return 39;
			// uint.MaxValue marks a type that has no id in this table. It is never returned for a
			// listed type, because the largest id is 39.
			return uint.MaxValue;
		}

		/// <summary>
		/// Adds no entries: the dictionary the caller passes in is left exactly as it was received.
		/// </summary>
		void IManagedRegistrar.RegisterWrapperTypes (System.Collections.Generic.Dictionary<RuntimeTypeHandle, RuntimeTypeHandle> type)
		{
		}

		/// <summary>
		/// Creates the managed object for an existing native instance by calling the type's
		/// constructor that takes a NativeHandle. Only 29 of the 40 type ids have an entry here, so
		/// each check is an exact handle match and the order of the checks does not affect the
		/// result. Types 0, 15, 22, 23, 24, 29, 30, 31, 35, 37 and 39 are not listed and fall
		/// through to null.
		/// </summary>
		INativeObject IManagedRegistrar.ConstructNSObject (RuntimeTypeHandle typeHandle, NativeHandle nativeHandle)
		{
			if (typeHandle.Equals(typeof (global::Pha_Mac.AboutDialog).TypeHandle)) return new global::Pha_Mac.AboutDialog (nativeHandle);
			if (typeHandle.Equals(typeof (global::Pha_Mac.AboutDialogController).TypeHandle)) return new global::Pha_Mac.AboutDialogController (nativeHandle);
			if (typeHandle.Equals(typeof (global::Pha_Mac.AppUpdate).TypeHandle)) return new global::Pha_Mac.AppUpdate (nativeHandle);
			if (typeHandle.Equals(typeof (global::Pha_Mac.AppUpdateController).TypeHandle)) return new global::Pha_Mac.AppUpdateController (nativeHandle);
			if (typeHandle.Equals(typeof (global::Pha_Mac.AskUserAsync).TypeHandle)) return new global::Pha_Mac.AskUserAsync (nativeHandle);
			if (typeHandle.Equals(typeof (global::Pha_Mac.AskUserAsyncController).TypeHandle)) return new global::Pha_Mac.AskUserAsyncController (nativeHandle);
			if (typeHandle.Equals(typeof (global::Pha_Mac.EditGateway).TypeHandle)) return new global::Pha_Mac.EditGateway (nativeHandle);
			if (typeHandle.Equals(typeof (global::Pha_Mac.EditGatewayController).TypeHandle)) return new global::Pha_Mac.EditGatewayController (nativeHandle);
			if (typeHandle.Equals(typeof (global::Pha_Mac.EditTag).TypeHandle)) return new global::Pha_Mac.EditTag (nativeHandle);
			if (typeHandle.Equals(typeof (global::Pha_Mac.EditTagController).TypeHandle)) return new global::Pha_Mac.EditTagController (nativeHandle);
			if (typeHandle.Equals(typeof (global::Pha_Mac.GatewayCertificate).TypeHandle)) return new global::Pha_Mac.GatewayCertificate (nativeHandle);
			if (typeHandle.Equals(typeof (global::Pha_Mac.GatewayCertificateController).TypeHandle)) return new global::Pha_Mac.GatewayCertificateController (nativeHandle);
			if (typeHandle.Equals(typeof (global::Pha_Mac.GatewayError).TypeHandle)) return new global::Pha_Mac.GatewayError (nativeHandle);
			if (typeHandle.Equals(typeof (global::Pha_Mac.GatewayErrorController).TypeHandle)) return new global::Pha_Mac.GatewayErrorController (nativeHandle);
			if (typeHandle.Equals(typeof (global::Pha_Mac.HostPINDialog).TypeHandle)) return new global::Pha_Mac.HostPINDialog (nativeHandle);
			if (typeHandle.Equals(typeof (global::Pha_Mac.HostPINDialogController).TypeHandle)) return new global::Pha_Mac.HostPINDialogController (nativeHandle);
			if (typeHandle.Equals(typeof (global::Pha_Mac.HostSettings).TypeHandle)) return new global::Pha_Mac.HostSettings (nativeHandle);
			if (typeHandle.Equals(typeof (global::Pha_Mac.HostSettingsController).TypeHandle)) return new global::Pha_Mac.HostSettingsController (nativeHandle);
			if (typeHandle.Equals(typeof (global::Pha_Mac.MainWindow).TypeHandle)) return new global::Pha_Mac.MainWindow (nativeHandle);
			if (typeHandle.Equals(typeof (global::Pha_Mac.MainWindowController).TypeHandle)) return new global::Pha_Mac.MainWindowController (nativeHandle);
			if (typeHandle.Equals(typeof (global::Pha_Mac.NSTextFieldExtended).TypeHandle)) return new global::Pha_Mac.NSTextFieldExtended (nativeHandle);
			if (typeHandle.Equals(typeof (global::Pha_Mac.PermissionToConnect).TypeHandle)) return new global::Pha_Mac.PermissionToConnect (nativeHandle);
			if (typeHandle.Equals(typeof (global::Pha_Mac.PermissionToConnectController).TypeHandle)) return new global::Pha_Mac.PermissionToConnectController (nativeHandle);
			if (typeHandle.Equals(typeof (global::Pha_Mac.SelectContext).TypeHandle)) return new global::Pha_Mac.SelectContext (nativeHandle);
			if (typeHandle.Equals(typeof (global::Pha_Mac.SelectContextController).TypeHandle)) return new global::Pha_Mac.SelectContextController (nativeHandle);
			if (typeHandle.Equals(typeof (global::Pha_Mac.ViewActiveUsers).TypeHandle)) return new global::Pha_Mac.ViewActiveUsers (nativeHandle);
			if (typeHandle.Equals(typeof (global::Pha_Mac.ViewActiveUsersController).TypeHandle)) return new global::Pha_Mac.ViewActiveUsersController (nativeHandle);
			if (typeHandle.Equals(typeof (global::Pha_Mac.ViewGateway).TypeHandle)) return new global::Pha_Mac.ViewGateway (nativeHandle);
			if (typeHandle.Equals(typeof (global::Pha_Mac.ViewGatewayController).TypeHandle)) return new global::Pha_Mac.ViewGatewayController (nativeHandle);
			// Null tells the caller that this table cannot construct the requested type; this
			// includes any type that has a LookupType id but no line above.
			return null;
		}

		/// <summary>
		/// Always returns null: it ignores the type handle, the native handle and the owns flag, so
		/// no INativeObject is ever constructed through this path.
		/// </summary>
		INativeObject IManagedRegistrar.ConstructINativeObject (RuntimeTypeHandle typeHandle, NativeHandle nativeHandle, bool owns)
		{
			return null;
		}
	}
}
namespace Pha_Mac {
	/// <summary>Represents different source of errors in a proxy connect or disconnect operation.</summary>
	public enum ConfigErrorType {
        /// <summary>No error came from gateway.</summary>
        NoError = 0,
        /// <summary>Error came from a certificate.</summary>
        CertError = 1,
        /// <summary>Error came from something other than a certificate.</summary>
        RegularError = 2,
    }
}
#pragma warning restore CA1416
