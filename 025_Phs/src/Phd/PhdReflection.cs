#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Phd {

/// <summary>Holder for reflection information generated from Phd.proto</summary>
public static class PhdReflection {

  #region Descriptor
  /// <summary>File descriptor for Phd.proto</summary>
  public static pbr::FileDescriptor Descriptor {
    // The runtime runs the static constructor before this getter is first reached, so the field is
    // already assigned here. If that constructor threw, every access fails with a
    // TypeInitializationException instead of returning null.
    get { return descriptor; }
  }
  /// <summary>
  /// This field is assigned in one place only, the static constructor, and it is never reassigned
  /// afterwards. Every caller of Descriptor therefore shares this same FileDescriptor instance for
  /// the life of the process.
  /// </summary>
  private static pbr::FileDescriptor descriptor;

  /// <summary>
  /// The runtime calls this static constructor at most once, before first use of the class, and
  /// guards it against concurrent first access. The order inside it matters: the schema bytes must
  /// be decoded before the call that builds the descriptor can consume them.
  /// </summary>
  static PhdReflection() {
    // string.Concat joins the chunks into one base64 string before decoding. The break points
    // between chunks carry no meaning, but the chunk order does. FromBase64String throws a
    // FormatException if the joined text is not valid base64, and that failure then surfaces as
    // the type-initialization error described for the getter.
    byte[] descriptorData = global::System.Convert.FromBase64String(
        string.Concat(
          "CglQaGQucHJvdG8SA3BoZBobZ29vZ2xlL3Byb3RvYnVmL2VtcHR5LnByb3Rv",
          "Gh5nb29nbGUvcHJvdG9idWYvd3JhcHBlcnMucHJvdG8iGAoHSFJlc3VsdBIN",
          "CgVzY29kZRgBIAEoESJhChFBZ2VudFJlZ2lzdHJhdGlvbhIOCgZzb2NrZXQY",
          "ASABKAkSCwoDcGlkGAIgASgFEgwKBHVzZXIYAyABKAkSEAoIaXNhY3RpdmUY",
          "BCABKAgSDwoHY29udGV4dBgFIAEoCSJ8ChpQZXJtaXNzaW9uVG9Db25uZWN0",
          "TWVzc2FnZRIPCgdncmFudGVkGAEgASgIEhMKC2FwcGxpY2F0aW9uGAIgASgJ",
          "Eg8KB2dhdGV3YXkYAyABKAkSEgoKcGVybWlzc2lvbhgEIAEoBRITCgt0aW1l",
          "b3V0c2VjcxgFIAEoBSJvChFTZXNzaW9uUGFyYW1ldGVycxIQCghwcm90b2Nv",
          "bBgBIAEoCRIPCgdzdGF0aW9uGAIgASgJEg8KB2dhdGV3YXkYAyABKAkSFQoN",
          "d29ya3N0YXRpb25JRBgEIAEoCRIPCgdob3N0UElOGAUgASgJIiAKDFNldHRp",
          "bmdzSnNvbhIQCghzZXR0aW5ncxgBIAEoCSJyChxTZXR0aW5nc0NvbnRleHRD",
          "bGllbnRNZXNzYWdlEg8KB2NvbnRleHQYASABKAkSEAoIc2V0dGluZ3MYAiAB",
          "KAkSDgoGc29ja2V0GAMgASgJEh8KF3JlbW92ZU9sZEdhdGV3YXlDb25maWdz",
          "GAQgASgIIlcKHFNldHRpbmdzQ29udGV4dFNlcnZlck1lc3NhZ2USDwoHY29u",
          "dGV4dBgBIAEoCRIVCg13b3Jrc3RhdGlvbklEGAIgASgJEg8KB2hvc3RQSU4Y",
          "AyABKAkigAEKElRlc3RHYXRld2F5TWVzc2FnZRIQCghwcm90b2NvbBgBIAEo",
          "CRIPCgdnYXRld2F5GAIgASgJEg8KB2hSZXN1bHQYAyABKAUSDwoHbWVzc2Fn",
          "ZRgEIAEoCRIVCg1jZXJ0RXJyb3JKc29uGAUgASgJEg4KBnNvY2tldBgGIAEo",
          "CSI5ChZTdGF0dXNSZXBvcnRpbmdNZXNzYWdlEhEKCWV2ZW50Q29kZRgBIAEo",
          "BRIMCgRpbmZvGAIgASgJItoBChNnUlBDVXNlck1vZGVQcm9maWxlEgsKA2tl",
          "eRgBIAEoCRITCgtkZXNjcmlwdGlvbhgCIAEoCRIRCglpbWFnZVR5cGUYAyAB",
          "KAUSFAoMaW1hZ2VRdWFsaXR5GAQgASgFEiIKGmZvcmVncm91bmRQb2xsaW5n",
          "RnJlcXVlbmN5GAUgASgFEiIKGmJhY2tncm91bmRQb2xsaW5nRnJlcXVlbmN5",
          "GAYgASgFEhgKEGNhcHR1cmVGcmVxdWVuY3kYByABKAUSFgoOYmFuZHdpZHRo",
          "TGltaXQYCCABKAUikgEKFGdSUENDYXB0dXJpbmdQcm9maWxlEgsKA2tleRgB",
          "IAEoCRIpCgdwcm9maWxlGAIgASgLMhgucGhkLmdSUENVc2VyTW9kZVByb2Zp",
          "bGUSLQoJaW1hZ2VUeXBlGAMgASgOMhoucGhkLmdSUENVc2VyTW9kZUltYWdl",
          "VHlwZRITCgtjb21wcmVzc2lvbhgEIAEoBSJCChhnUlBDUHJvY2Vzc01lc3Nh",
          "Z2VSZXN1bHQSJgoGcmVzdWx0GAEgASgOMhYucGhkLmdSUENwcnhjYXBfZXJy",
          "b3JzIiYKEmdSUENBY3R1YWxQcm90b2NvbBIQCghwcm90b2NvbBgBIAEoBSI4",
          "ChpQaHNTZXJ2aWNlQ29uc3RydWN0TWVzc2FnZRIaChJzY3JlZW5fYnVmZmVy",
          "X3NpemUYASABKAUiXQoaQmVnaW5EaXNwbGF5Q2FwdHVyZU1lc3NhZ2USKgoH",
          "cHJvZmlsZRgBIAEoCzIZLnBoZC5nUlBDQ2FwdHVyaW5nUHJvZmlsZRITCgt3",
          "YWtlX3NjcmVlbhgCIAEoCCJgChxQcm9jZXNzRGlzcGxheUNhcHR1cmVNZXNz",
          "YWdlEg4KBmJ1ZmZlchgBIAEoDBINCgVzaGlmdBgCIAEoBRIMCgRzaXplGAMg",
          "ASgFEhMKC2hlYWRlcl9zaXplGAQgASgFIigKEVNjcmVlbkRhdGFSZXF1ZXN0",
          "EhMKC2J1ZmZlcl9zaXplGAEgASgFIlkKEVNjcmVlbkRhdGFNZXNzYWdlEigK",
          "Bm9wY29kZRgBIAEoDjIYLnBoZC5nUlBDcHJ4Y2FwX29wY29kZV90EgwKBHNp",
          "emUYAiABKAUSDAoEZGF0YRgDIAEoDCKjAQoTU3RhdHVzVXBkYXRlTWVzc2Fn",
          "ZRIhCgVzdGF0ZRgBIAEoDjISLnBoZC5nUlBDSG9zdFN0YXRlEiYKB3NoYXJp",
          "bmcYAiABKA4yFS5waGQuZ1JQQ1NoYXJpbmdTdGF0ZRIwCglyZXBvcnRpbmcY",
          "AyABKA4yHS5waGQuZ1JQQ1N0YXR1c1JlcG9ydGluZ1N0YXRlEg8KB3dhaXRp",
          "bmcYBCABKAgiNgoXVXNlck5vdGlmaWNhdGlvbk1lc3NhZ2USDQoFdGl0bGUY",
          "ASABKAkSDAoEdGV4dBgCIAEoCSKYAgoSVmlld2VySm9pbnRNZXNzYWdlEg8K",
          "B2dhdGV3YXkYASABKAkSEwoLYXBwSWRJc0d1aWQYAiABKAgSEQoJYXBwSWRf",
          "STY0GAMgASgDEhIKCmFwcElkX0d1aWQYBCABKAwSEQoJdHlwZUZsYWdzGAUg",
          "ASgFEg0KBXdrc0lkGAYgASgMEhEKCXByb2Nlc3NJZBgHIAEoDBITCgtkaXNw",
          "bGF5TmFtZRgIIAEoCRIZChFhdXRoZW50aWNhdGVkTmFtZRgJIAEoCRIQCghw",
          "cm90b2NvbBgKIAEoCRIPCgdhZGRyZXNzGAsgASgJEi0KB2FwcFR5cGUYDCAB",
          "KA4yHC5waGQuZ1JQQ0hvc3RBcHBsaWNhdGlvblR5cGUiUgoWRnlpTWVkQ29u",
          "dHJvbElkTWVzc2FnZRIRCgljb250cm9sSWQYASABKAMSFQoNY29udHJvbElk",
          "R3VpZBgCIAEoDBIOCgZpc0d1aWQYAyABKAgiqQEKJENsaWVudEFwcGxpY2F0",
          "aW9uRGlzY29ubmVjdGVkTWVzc2FnZRItCgdhcHBUeXBlGAEgASgOMhwucGhk",
          "LmdSUENIb3N0QXBwbGljYXRpb25UeXBlEhkKEWF1dGhlbnRpY2F0ZWROYW1l",
          "GAIgASgJEg8KB2FkZHJlc3MYAyABKAkSEQoJcHJvY2Vzc0lkGAQgASgMEhMK",
          "C2Rpc3BsYXlOYW1lGAUgASgJIigKFlNldHRpbmdzQ2hhbmdlZE1lc3NhZ2US",
          "DgoGZGlzcElEGAEgASgFImoKE1BsYXRmb3JtSW5mb01lc3NhZ2USEQoJb1NW",
          "ZXJzaW9uGAEgASgJEhQKDGhvc3RWZXJNYWpvchgCIAEoBRIUCgxob3N0VmVy",
          "TWlub3IYAyABKAUSFAoMaG9zdFZlckJ1aWxkGAQgASgFIoYBCg1nUlBDRm9y",
          "bWF0RXRjEg4KBmZvcm1hdBgBIAEoBRIMCgRuYW1lGAIgASgJEg4KBmFzcGVj",
          "dBgDIAEoBRINCgV0eW1lZBgEIAEoBRIMCgRzaXplGAUgASgFEgwKBGRhdGEY",
          "BiABKAwSDQoFaW5kZXgYByABKAUSDQoFbG9jYWwYCCABKAgiNQoOZ1JQQ0Rh",
          "dGFPYmplY3QSIwoHZm9ybWF0cxgBIAMoCzISLnBoZC5nUlBDRm9ybWF0RXRj",
          "IjIKEmdSUENGaWxlU3lzdGVtSW5mbxIMCgRuYW1lGAEgASgJEg4KBmxlbmd0",
          "aBgCIAEoAyIcCg5nUlBDRmlsZVN0cmVhbRIKCgJpZBgBIAEoDSJQChVGaWxl",
          "U3RyZWFtUmVhZE1lc3NhZ2USIwoGc3RyZWFtGAEgASgLMhMucGhkLmdSUENG",
          "aWxlU3RyZWFtEhIKCmJ1ZmZlclNpemUYAiABKA0iLQoPRmlsZURhdGFNZXNz",
          "YWdlEgwKBHNpemUYASABKAUSDAoEZGF0YRgCIAEoDCquAQoVZ1JQQ1VzZXJN",
          "b2RlSW1hZ2VUeXBlEhgKFGltYWdldHlwZVVOU1BFQ0lGSUVEEAASEQoNaW1h",
          "Z2V0eXBlSlBFRxABEhQKEGltYWdldHlwZUhEUGhvdG8QAhIVChFpbWFnZXR5",
          "cGVKUEVHMjAwMBADEhQKEGltYWdldHlwZUhleHRpbGUQBBIQCgxpbWFnZXR5",
          "cGVCTVAQBRITCg9pbWFnZXR5cGVCTVBYT1IQBiqTAQoTZ1JQQ3ByeGNhcF9v",
          "cGNvZGVfdBISCg5QUlhDQVBfT1BfTk9ORRAAEhMKD1BSWENBUF9PUF9FUlJP",
          "UhABEhgKFFBSWENBUF9PUF9DSEVDS1BPSU5UEAISGQoVUFJYQ0FQX09QX1ND",
          "UkVFTl9EQVRBEAMSHgoaUFJYQ0FQX09QX1NDUkVFTl9DT01QTEVURUQQBCqL",
          "AQoRZ1JQQ3ByeGNhcF9lcnJvcnMSEwoPUFJYQ1BBX0VSUl9OT05FEAASFgoR",
          "UFJYQ0FQX0VSUl9TWVNURU0Q6QcSGQoUUFJYQ0FQX0VSUl9DQVBUVVJJTkcQ",
          "6gcSFgoRUFJYQ0FQX0VSUl9DTE9TRUQQ6wcSFgoRUFJYQ0FQX0JBRF9QQVJB",
          "TVMQ7AcqdwoNZ1JQQ0hvc3RTdGF0ZRITCg9zdGF0ZU5vdFJ1bm5pbmcQABIY",
          "ChRzdGF0ZVJ1bm5pbmdEaXNhYmxlZBABEhwKGHN0YXRlUnVubmluZ05vdENv",
          "bm5lY3RlZBACEhkKFXN0YXRlUnVubmluZ0Nvbm5lY3RlZBADKi8KEGdSUENT",
          "aGFyaW5nU3RhdGUSDgoKTm90U2hhcmluZxAAEgsKB1NoYXJpbmcQASpIChhn",
          "UlBDU3RhdHVzUmVwb3J0aW5nU3RhdGUSEAoMaW5pdGlhbGl6aW5nEAASEgoF",
          "ZXJyb3IQ////////////ARIGCgJvaxABKlMKF2dSUENIb3N0QXBwbGljYXRp",
          "b25UeXBlEggKBE5vbmUQABIRCg1SZW1vdGVDb250cm9sEAESDQoJQ2xpcGJv",
          "YXJkEAISDAoIVGVybWluYWwQAzKYCgoKUGhkU2VydmljZRI1Cg1SZWdpc3Rl",
          "ckFnZW50EhYucGhkLkFnZW50UmVnaXN0cmF0aW9uGgwucGhkLkhSZXN1bHQS",
          "NgoOU2V0QWN0aXZlQWdlbnQSFi5waGQuQWdlbnRSZWdpc3RyYXRpb24aDC5w",
          "aGQuSFJlc3VsdBI3Cg9VbnJlZ2lzdGVyQWdlbnQSFi5waGQuQWdlbnRSZWdp",
          "c3RyYXRpb24aDC5waGQuSFJlc3VsdBJRChRHZXRTZXNzaW9uUGFyYW1ldGVy",
          "cxIhLnBoZC5TZXR0aW5nc0NvbnRleHRDbGllbnRNZXNzYWdlGhYucGhkLlNl",
          "c3Npb25QYXJhbWV0ZXJzEjEKE1Rlcm1pbmF0ZUNvbm5lY3Rpb24SDC5waGQu",
          "SFJlc3VsdBoMLnBoZC5IUmVzdWx0ElUKGlBlcm1pc3Npb25Ub0Nvbm5lY3RH",
          "cmFudGVkEh8ucGhkLlBlcm1pc3Npb25Ub0Nvbm5lY3RNZXNzYWdlGhYuZ29v",
          "Z2xlLnByb3RvYnVmLkVtcHR5EkcKD0dldFNldHRpbmdzSnNvbhIhLnBoZC5T",
          "ZXR0aW5nc0NvbnRleHRDbGllbnRNZXNzYWdlGhEucGhkLlNldHRpbmdzSnNv",
          "bhJMCg9QdXRTZXR0aW5nc0pzb24SIS5waGQuU2V0dGluZ3NDb250ZXh0Q2xp",
          "ZW50TWVzc2FnZRoWLmdvb2dsZS5wcm90b2J1Zi5FbXB0eRJUChNMb2FkU2V0",
          "dGluZ3NDb250ZXh0EiEucGhkLlNldHRpbmdzQ29udGV4dENsaWVudE1lc3Nh",
          "Z2UaGi5nb29nbGUucHJvdG9idWYuQm9vbFZhbHVlElIKFVVubG9hZFNldHRp",
          "bmdzQ29udGV4dBIhLnBoZC5TZXR0aW5nc0NvbnRleHRDbGllbnRNZXNzYWdl",
          "GhYuZ29vZ2xlLnByb3RvYnVmLkVtcHR5ElUKF0dldFN0YXRpb25OYW1lRXZh",
          "bHVhdGVkEhwuZ29vZ2xlLnByb3RvYnVmLlN0cmluZ1ZhbHVlGhwuZ29vZ2xl",
          "LnByb3RvYnVmLlN0cmluZ1ZhbHVlEkwKGlJlc2VuZEhvc3RTdGF0dXNUb0dh",
          "dGV3YXlzEhYuZ29vZ2xlLnByb3RvYnVmLkVtcHR5GhYuZ29vZ2xlLnByb3Rv",
          "YnVmLkVtcHR5Ej8KDVN5c3RlbVN1c3BlbmQSFi5nb29nbGUucHJvdG9idWYu",
          "RW1wdHkaFi5nb29nbGUucHJvdG9idWYuRW1wdHkSPgoMU3lzdGVtUmVzdW1l",
          "EhYuZ29vZ2xlLnByb3RvYnVmLkVtcHR5GhYuZ29vZ2xlLnByb3RvYnVmLkVt",
          "cHR5Ej4KC1Rlc3RHYXRld2F5EhcucGhkLlRlc3RHYXRld2F5TWVzc2FnZRoW",
          "Lmdvb2dsZS5wcm90b2J1Zi5FbXB0eRJDChFDYW5jZWxUZXN0R2F0ZXdheRIW",
          "Lmdvb2dsZS5wcm90b2J1Zi5FbXB0eRoWLmdvb2dsZS5wcm90b2J1Zi5FbXB0",
          "eRJdChtMYXN0U3RhdHVzUmVwb3J0aW5nUHJvZ3Jlc3MSIS5waGQuU2V0dGlu",
          "Z3NDb250ZXh0Q2xpZW50TWVzc2FnZRobLnBoZC5TdGF0dXNSZXBvcnRpbmdN",
          "ZXNzYWdlEjoKCEV4aXRIb3N0EhYuZ29vZ2xlLnByb3RvYnVmLkVtcHR5GhYu",
          "Z29vZ2xlLnByb3RvYnVmLkVtcHR5MuUFCgpQaHNTZXJ2aWNlEkkKDk9uQ29u",
          "c3RydWN0aW9uEh8ucGhkLlBoc1NlcnZpY2VDb25zdHJ1Y3RNZXNzYWdlGhYu",
          "Z29vZ2xlLnByb3RvYnVmLkVtcHR5EkQKE0JlZ2luRGlzcGxheUNhcHR1cmUS",
          "Hy5waGQuQmVnaW5EaXNwbGF5Q2FwdHVyZU1lc3NhZ2UaDC5waGQuSFJlc3Vs",
          "dBJBCg5BY3R1YWxQcm90b2NvbBIWLmdvb2dsZS5wcm90b2J1Zi5FbXB0eRoX",
          "LnBoZC5nUlBDQWN0dWFsUHJvdG9jb2wSUgoOUHJvY2Vzc01lc3NhZ2USIS5w",
          "aGQuUHJvY2Vzc0Rpc3BsYXlDYXB0dXJlTWVzc2FnZRodLnBoZC5nUlBDUHJv",
          "Y2Vzc01lc3NhZ2VSZXN1bHQSRwoVUmVmcmVzaERpc3BsYXlDYXB0dXJlEhYu",
          "Z29vZ2xlLnByb3RvYnVmLkVtcHR5GhYuZ29vZ2xlLnByb3RvYnVmLkVtcHR5",
          "EkwKF0N1cnJlbnRDYXB0dXJpbmdQcm9maWxlEhYuZ29vZ2xlLnByb3RvYnVm",
          "LkVtcHR5GhkucGhkLmdSUENDYXB0dXJpbmdQcm9maWxlEkwKF1JlZnJlc2hD",
          "YXB0dXJpbmdQcm9maWxlEhkucGhkLmdSUENDYXB0dXJpbmdQcm9maWxlGhYu",
          "Z29vZ2xlLnByb3RvYnVmLkVtcHR5EkAKDlJlYWRTY3JlZW5EYXRhEhYucGhk",
          "LlNjcmVlbkRhdGFSZXF1ZXN0GhYucGhkLlNjcmVlbkRhdGFNZXNzYWdlEkIK",
          "CUxhc3RFcnJvchIWLmdvb2dsZS5wcm90b2J1Zi5FbXB0eRodLnBoZC5nUlBD",
          "UHJvY2Vzc01lc3NhZ2VSZXN1bHQSRAoSU3RvcERpc3BsYXlDYXB0dXJlEhYu",
          "Z29vZ2xlLnByb3RvYnVmLkVtcHR5GhYuZ29vZ2xlLnByb3RvYnVmLkVtcHR5",
          "MrQICgpQaGFTZXJ2aWNlEkAKDFN0YXR1c1VwZGF0ZRIYLnBoZC5TdGF0dXNV",
          "cGRhdGVNZXNzYWdlGhYuZ29vZ2xlLnByb3RvYnVmLkVtcHR5ElUKGlJlcXVl",
          "c3RQZXJtaXNzaW9uVG9Db25uZWN0Eh8ucGhkLlBlcm1pc3Npb25Ub0Nvbm5l",
          "Y3RNZXNzYWdlGhYuZ29vZ2xlLnByb3RvYnVmLkVtcHR5EkgKEFVzZXJOb3Rp",
          "ZmljYXRpb24SHC5waGQuVXNlck5vdGlmaWNhdGlvbk1lc3NhZ2UaFi5nb29n",
          "bGUucHJvdG9idWYuRW1wdHkSRAoOSXNTY3JlZW5Bc2xlZXASFi5nb29nbGUu",
          "cHJvdG9idWYuRW1wdHkaGi5nb29nbGUucHJvdG9idWYuQm9vbFZhbHVlEkUK",
          "ElZpZXdlckVudGVyZWRKb2ludBIXLnBoZC5WaWV3ZXJKb2ludE1lc3NhZ2Ua",
          "Fi5nb29nbGUucHJvdG9idWYuRW1wdHkSQgoPVmlld2VyTGVmdEpvaW50Ehcu",
          "cGhkLlZpZXdlckpvaW50TWVzc2FnZRoWLmdvb2dsZS5wcm90b2J1Zi5FbXB0",
          "eRJGCg9GeWlNZWRDb250cm9sSWQSGy5waGQuRnlpTWVkQ29udHJvbElkTWVz",
          "c2FnZRoWLmdvb2dsZS5wcm90b2J1Zi5FbXB0eRJiCh1DbGllbnRBcHBsaWNh",
          "dGlvbkRpc2Nvbm5lY3RlZBIpLnBoZC5DbGllbnRBcHBsaWNhdGlvbkRpc2Nv",
          "bm5lY3RlZE1lc3NhZ2UaFi5nb29nbGUucHJvdG9idWYuRW1wdHkSRgoPU2V0",
          "dGluZ3NDaGFuZ2VkEhsucGhkLlNldHRpbmdzQ2hhbmdlZE1lc3NhZ2UaFi5n",
          "b29nbGUucHJvdG9idWYuRW1wdHkSRAoRVGVzdEdhdGV3YXlSZXN1bHQSFy5w",
          "aGQuVGVzdEdhdGV3YXlNZXNzYWdlGhYuZ29vZ2xlLnByb3RvYnVmLkVtcHR5",
          "Ek4KF1N0YXR1c1JlcG9ydGluZ1Byb2dyZXNzEhsucGhkLlN0YXR1c1JlcG9y",
          "dGluZ01lc3NhZ2UaFi5nb29nbGUucHJvdG9idWYuRW1wdHkSQAoMUGxhdGZv",
          "cm1JbmZvEhYuZ29vZ2xlLnByb3RvYnVmLkVtcHR5GhgucGhkLlBsYXRmb3Jt",
          "SW5mb01lc3NhZ2USUQoUU2V0dGluZ3NDb250ZXh0QWRkZWQSIS5waGQuU2V0",
          "dGluZ3NDb250ZXh0U2VydmVyTWVzc2FnZRoWLmdvb2dsZS5wcm90b2J1Zi5F",
          "bXB0eRJTChZTZXR0aW5nc0NvbnRleHREZWxldGVkEiEucGhkLlNldHRpbmdz",
          "Q29udGV4dFNlcnZlck1lc3NhZ2UaFi5nb29nbGUucHJvdG9idWYuRW1wdHky",
          "jAQKDFBoQ2xhU2VydmljZRJRChtFbmFibGVDb250ZW50c0NoYW5nZWRFdmVu",
          "dHMSGi5nb29nbGUucHJvdG9idWYuQm9vbFZhbHVlGhYuZ29vZ2xlLnByb3Rv",
          "YnVmLkVtcHR5EkQKFUNhcHR1cmVMb2NhbENsaXBib2FyZBIWLmdvb2dsZS5w",
          "cm90b2J1Zi5FbXB0eRoTLnBoZC5nUlBDRGF0YU9iamVjdBJEChVEZWxheVJl",
          "bmRlckRhdGFPYmplY3QSEy5waGQuZ1JQQ0RhdGFPYmplY3QaFi5nb29nbGUu",
          "cHJvdG9idWYuRW1wdHkSSgoRR2V0RmlsZVN5c3RlbUluZm8SHC5nb29nbGUu",
          "cHJvdG9idWYuU3RyaW5nVmFsdWUaFy5waGQuZ1JQQ0ZpbGVTeXN0ZW1JbmZv",
          "EkkKFEdldFJlYWRTdHJlYW1Gb3JGaWxlEhwuZ29vZ2xlLnByb3RvYnVmLlN0",
          "cmluZ1ZhbHVlGhMucGhkLmdSUENGaWxlU3RyZWFtEkYKElJlYWRGcm9tRmls",
          "ZVN0cmVhbRIaLnBoZC5GaWxlU3RyZWFtUmVhZE1lc3NhZ2UaFC5waGQuRmls",
          "ZURhdGFNZXNzYWdlEj4KD0Nsb3NlRmlsZVN0cmVhbRITLnBoZC5nUlBDRmls",
          "ZVN0cmVhbRoWLmdvb2dsZS5wcm90b2J1Zi5FbXB0eTKQAQoMUGhDbHNTZXJ2",
          "aWNlEkoKGENsaXBib2FyZENvbnRlbnRzQ2hhbmdlZBIWLmdvb2dsZS5wcm90",
          "b2J1Zi5FbXB0eRoWLmdvb2dsZS5wcm90b2J1Zi5FbXB0eRI0CgpSZW5kZXJE",
          "YXRhEhIucGhkLmdSUENGb3JtYXRFdGMaEi5waGQuZ1JQQ0Zvcm1hdEV0Y0IG",
          "qgIDUGhkYgZwcm90bzM="));
    // Reading the Empty and wrappers Descriptor properties triggers those classes' own
    // initialization first, so the dependencies exist before this schema links to them. The
    // runtime pairs the enum array (seven types) and the message array (31 entries) with the
    // schema's declarations by position, so reordering entries would bind the wrong CLR type or
    // parser. Each propertyNames list is matched to fields in order: HResult has the single
    // property "Scode", while ViewerJointMessage lists twelve. The first null means the file
    // declares no extensions. In each message entry, the four trailing nulls mean no oneofs,
    // nested enums, extensions or nested types.
    descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
        new pbr::FileDescriptor[] { global::Google.Protobuf.WellKnownTypes.EmptyReflection.Descriptor, global::Google.Protobuf.WellKnownTypes.WrappersReflection.Descriptor, },
        new pbr::GeneratedClrTypeInfo(new[] {typeof(global::Phd.gRPCUserModeImageType), typeof(global::Phd.gRPCprxcap_opcode_t), typeof(global::Phd.gRPCprxcap_errors), typeof(global::Phd.gRPCHostState), typeof(global::Phd.gRPCSharingState), typeof(global::Phd.gRPCStatusReportingState), typeof(global::Phd.gRPCHostApplicationType), }, null, new pbr::GeneratedClrTypeInfo[] {
          new pbr::GeneratedClrTypeInfo(typeof(global::Phd.HResult), global::Phd.HResult.Parser, new[]{ "Scode" }, null, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(global::Phd.AgentRegistration), global::Phd.AgentRegistration.Parser, new[]{ "Socket", "Pid", "User", "Isactive", "Context" }, null, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(global::Phd.PermissionToConnectMessage), global::Phd.PermissionToConnectMessage.Parser, new[]{ "Granted", "Application", "Gateway", "Permission", "Timeoutsecs" }, null, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(global::Phd.SessionParameters), global::Phd.SessionParameters.Parser, new[]{ "Protocol", "Station", "Gateway", "WorkstationID", "HostPIN" }, null, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(global::Phd.SettingsJson), global::Phd.SettingsJson.Parser, new[]{ "Settings" }, null, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(global::Phd.SettingsContextClientMessage), global::Phd.SettingsContextClientMessage.Parser, new[]{ "Context", "Settings", "Socket", "RemoveOldGatewayConfigs" }, null, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(global::Phd.SettingsContextServerMessage), global::Phd.SettingsContextServerMessage.Parser, new[]{ "Context", "WorkstationID", "HostPIN" }, null, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(global::Phd.TestGatewayMessage), global::Phd.TestGatewayMessage.Parser, new[]{ "Protocol", "Gateway", "HResult", "Message", "CertErrorJson", "Socket" }, null, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(global::Phd.StatusReportingMessage), global::Phd.StatusReportingMessage.Parser, new[]{ "EventCode", "Info" }, null, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(global::Phd.gRPCUserModeProfile), global::Phd.gRPCUserModeProfile.Parser, new[]{ "Key", "Description", "ImageType", "ImageQuality", "ForegroundPollingFrequency", "BackgroundPollingFrequency", "CaptureFrequency", "BandwidthLimit" }, null, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(global::Phd.gRPCCapturingProfile), global::Phd.gRPCCapturingProfile.Parser, new[]{ "Key", "Profile", "ImageType", "Compression" }, null, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(global::Phd.gRPCProcessMessageResult), global::Phd.gRPCProcessMessageResult.Parser, new[]{ "Result" }, null, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(global::Phd.gRPCActualProtocol), global::Phd.gRPCActualProtocol.Parser, new[]{ "Protocol" }, null, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(global::Phd.PhsServiceConstructMessage), global::Phd.PhsServiceConstructMessage.Parser, new[]{ "ScreenBufferSize" }, null, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(global::Phd.BeginDisplayCaptureMessage), global::Phd.BeginDisplayCaptureMessage.Parser, new[]{ "Profile", "WakeScreen" }, null, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(global::Phd.ProcessDisplayCaptureMessage), global::Phd.ProcessDisplayCaptureMessage.Parser, new[]{ "Buffer", "Shift", "Size", "HeaderSize" }, null, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(global::Phd.ScreenDataRequest), global::Phd.ScreenDataRequest.Parser, new[]{ "BufferSize" }, null, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(global::Phd.ScreenDataMessage), global::Phd.ScreenDataMessage.Parser, new[]{ "Opcode", "Size", "Data" }, null, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(global::Phd.StatusUpdateMessage), global::Phd.StatusUpdateMessage.Parser, new[]{ "State", "Sharing", "Reporting", "Waiting" }, null, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(global::Phd.UserNotificationMessage), global::Phd.UserNotificationMessage.Parser, new[]{ "Title", "Text" }, null, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(global::Phd.ViewerJointMessage), global::Phd.ViewerJointMessage.Parser, new[]{ "Gateway", "AppIdIsGuid", "AppIdI64", "AppIdGuid", "TypeFlags", "WksId", "ProcessId", "DisplayName", "AuthenticatedName", "Protocol", "Address", "AppType" }, null, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(global::Phd.FyiMedControlIdMessage), global::Phd.FyiMedControlIdMessage.Parser, new[]{ "ControlId", "ControlIdGuid", "IsGuid" }, null, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(global::Phd.ClientApplicationDisconnectedMessage), global::Phd.ClientApplicationDisconnectedMessage.Parser, new[]{ "AppType", "AuthenticatedName", "Address", "ProcessId", "DisplayName" }, null, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(global::Phd.SettingsChangedMessage), global::Phd.SettingsChangedMessage.Parser, new[]{ "DispID" }, null, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(global::Phd.PlatformInfoMessage), global::Phd.PlatformInfoMessage.Parser, new[]{ "OSVersion", "HostVerMajor", "HostVerMinor", "HostVerBuild" }, null, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(global::Phd.gRPCFormatEtc), global::Phd.gRPCFormatEtc.Parser, new[]{ "Format", "Name", "Aspect", "Tymed", "Size", "Data", "Index", "Local" }, null, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(global::Phd.gRPCDataObject), global::Phd.gRPCDataObject.Parser, new[]{ "Formats" }, null, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(global::Phd.gRPCFileSystemInfo), global::Phd.gRPCFileSystemInfo.Parser, new[]{ "Name", "Length" }, null, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(global::Phd.gRPCFileStream), global::Phd.gRPCFileStream.Parser, new[]{ "Id" }, null, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(global::Phd.FileStreamReadMessage), global::Phd.FileStreamReadMessage.Parser, new[]{ "Stream", "BufferSize" }, null, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(global::Phd.FileDataMessage), global::Phd.FileDataMessage.Parser, new[]{ "Size", "Data" }, null, null, null, null)
        }));
  }
  #endregion
}

}
#endregion Designer generated code
