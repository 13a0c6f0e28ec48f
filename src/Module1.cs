/*
 * Declares the native APC library's entry points, enums, structs and callback types for P/Invoke.
 * Enum members take their native values by position from 0, so their order must match the
 * library's; the structs are laid out sequentially to match its C structs. Strings marked
 * CharSet.Unicode cross as UTF-16, and so does _apc_file_info.filename, which Form1 reads with new
 * String(char*).
 */
using System;
using System.Runtime.InteropServices;
namespace apcdemo
{
	public enum _apc_status
	{
		APC_SUCCESS,
		APC_CLIENT_OUTDATED,
		APC_ERR_NOT_INITIALIZED,
		APC_ERR_AUTH_FAILED,
		APC_ERR_FILE_READ,
		APC_ERR_CANCELLED
	}

	public enum _apc_hash_status
	{
		APC_HINFO_READY,
		APC_HINFO_PROCESSED,
		APC_HINFO_UPLOADABLE,
		APC_HINFO_FILTERED
	}

	public enum _apc_hash_category
	{
		APC_CAT_UNKNOWN,
		APC_CAT_GOODWARE,
		APC_CAT_MALWARE
	}

	[StructLayout(LayoutKind.Sequential)]
	public unsafe struct _apc_file_info
	{
		public char* filename;
		/// <summary>
		/// 32 bytes, the size of the SHA-256 digest the tests compare with the hash column.
		/// </summary>
		public fixed byte hash[32];
		public ulong file_size;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct _apc_hash_info
	{
		public _apc_hash_status status;
		public _apc_hash_category category;
		public uint retry;
	}

	/// <summary>
	/// Native code calls these back with cdecl; a delegate passed to it must stay referenced while
	/// the library may still call it, or the garbage collector can reclaim it.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public unsafe delegate int apc_check_status_cb(_apc_file_info* fi, _apc_hash_status status, _apc_hash_category category, _apc_hash_info* info, uint retry, void* user_data);
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public unsafe delegate int apc_upload_start_cb(uint upload_id, _apc_file_info* fi, void* user_data);
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public unsafe delegate int apc_upload_progress_cb(uint upload_id, _apc_file_info* fi, double ul_now, double ul_total, void* user_data);
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public unsafe delegate int apc_upload_finish_cb(uint upload_id, _apc_file_info* fi, _apc_status result, void* user_data);

	// The binding of the vendor's native APC library.
	public static unsafe class Module1
	{
		/// <summary>
		/// The runtime adds the platform's library prefix and extension to this name when it loads
		/// it.
		/// </summary>
		private const String apc_library = "apc";

		[DllImport(apc_library, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		public static extern _apc_status apc_initialize(String proxy);

		[DllImport(apc_library, CallingConvention = CallingConvention.Cdecl)]
		public static extern _apc_status apc_uninitialize();

		[DllImport(apc_library, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		public static extern void apc_set_auth_url(String auth_url);

		[DllImport(apc_library, CallingConvention = CallingConvention.Cdecl)]
		public static extern _apc_status apc_authenticate();

		[DllImport(apc_library, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		public static extern _apc_status apc_check_file(String filename, apc_check_status_cb status_cb, apc_upload_start_cb upload_start_cb, apc_upload_progress_cb upload_progress_cb, apc_upload_finish_cb upload_finish_cb, void* user_data);

		/// <summary>
		/// The byte array is passed as a pointer to its first element.
		/// </summary>
		[DllImport(apc_library, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		public static extern _apc_status apc_check_hash(String filename, byte[] hash, ulong file_size, apc_check_status_cb status_cb, void* user_data);

		/// <summary>
		/// Returns a null-terminated 8-bit string, which callers copy with new String(sbyte*).
		/// </summary>
		[DllImport(apc_library, CallingConvention = CallingConvention.Cdecl)]
		public static extern sbyte* apc_strerror(_apc_status status);

		[DllImport(apc_library, CallingConvention = CallingConvention.Cdecl)]
		public static extern sbyte* apc_category_name(_apc_hash_category category);
	}
}
