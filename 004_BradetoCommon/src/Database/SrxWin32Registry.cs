/* SRxWin32Registry
 *
 * This is a specialized .NET class wrapper around certain Windows Registry operations
 * pertinent to SRx needs.
 */
#region namespace
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Win32;
using Newtonsoft.Json;

using System.Text.Json;
#endregion

namespace Bradeto.Common.Database
{
		public class SrxWin32Registry
	{
		/// <summary>
		/// When false, LoadBranchKeys throws, LoadBranchValues and LoadBranch return an empty
		/// result, and GetValue and SetValue return their starting Result without touching the
		/// registry.
		/// </summary>
		public static bool IsWindows => RuntimeInformation.IsOSPlatform(OSPlatform.Windows);

		/// <summary>Query the Windows registry, look inside the provided branch and return a list of all branch keys found
		/// <para> *** NOTE: throws an exception if not on Windows OS. Clients should check SrxWin32Registry::IsWindows first
		///        and take appropriate actions *** </para>
		/// </summary>
		/// <param name="branch">Registry branch to search</param>
		/// <exception cref="GarratroException">Not on Windows OS</exception>
		public static SrxResult<List<string>> LoadBranchKeys(string branch)
		{
			SrxResult<List<string>> resp = new SrxResult<List<string>>(false);
			// This throw is outside the try, so it reaches the caller instead of being stored on
			// the result.
			if (!IsWindows) throw new GarratroException(GarratroError.E_502_NOTIMPL);
			try
			{
				resp.Result = new List<string>();
				using (var rk = Registry.LocalMachine.OpenSubKey(branch, false))
				{
					// Thrown inside the try and caught below, so a missing branch becomes an
					// E_BADPARAM error on the result.
					if (rk == null) throw new GarratroException(GarratroError.E_BADPARAM);
					rk.GetSubKeyNames().ToList().ForEach(s => resp.Result.Add(s.Trim()));
				}
			}
			catch (GarratroException srx) { resp.SetErrors(srx); } catch (Exception ex) { resp.SetErrors(ex);}
			return resp;
		}

		/// <summary>Query the Windows registry, look inside the provided branch and return all name-value pairs
		/// <para> *** NOTE: if not on Windows OS, returns an empty result. Clients should check SrxWin32Registry::IsWindows first
		///        and take appropriate actions *** </para>
		/// </summary>
		/// <param name="branch">Registry branch to search</param>
		/// <param name="HKCR">Search under ClassesRoot instead of LocalMachine</param>
		public static SrxResult<Dictionary<string, object>> LoadBranchValues(string branch, bool HKCR = false)
		{
			RegistryKey? rk;
			SrxResult<Dictionary<string, object>> resp = new SrxResult<Dictionary<string, object>>(false);
			if (!IsWindows) return resp; // not on Windows, nothing to do
			try
			{
				// Keys ignore case after trimming. Two names that differ only by surrounding
				// spaces make Add throw, and the whole call reports the exception.
				resp.Result = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
				if (HKCR)
					rk = Registry.ClassesRoot.OpenSubKey(branch, false);
				else
					rk = Registry.LocalMachine.OpenSubKey(branch, false);
				// A null key is allowed in using, so the null check can stay inside the block.
				using (rk)
				{
					if (rk == null)
					{
						resp.SetLastError(GarratroError.E_BADPARAM);
						return resp;
					}
					// Values keep the object type GetValue returns, so numbers and arrays are not
					// turned into strings.
					rk.GetValueNames().ToList().ForEach(s => resp.Result.Add(s.Trim(), rk.GetValue(s)));
				}
			}
			catch (Exception ex) { resp.SetErrors(ex);}
			return resp;
        }

        /// <summary>Query the Windows registry, look inside the provided branch and return all name-value pairs as an object of type T
        /// <para> *** NOTE: if not on Windows OS, returns an empty object. Clients should check SrxWin32Registry::IsWindows first
        ///        and take appropriate actions *** </para>
        ///  Also, it could be possible to write the regestry to a file if path provided.
        /// </summary>
        /// <param name="branch">Registry branch to search</param>
        /// <param name="localFile">Registry branch output to file</param>
        public static SrxResult<T> LoadBranch<T>(string branch, string? localFile = null)
		{
			SrxResult<T> result = new SrxResult<T>(false);
			if (!IsWindows) return result;  // not on Windows, nothing to do
			try
			{
				Dictionary<string, object> dict = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

				using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(branch, false))
				{
					if (rk == null)
					{
						result.SetLastError(GarratroError.E_BADPARAM);
						return result;
					}
					rk.GetValueNames().ToList().ForEach(s => dict.Add(s.Trim(), rk.GetValue(s)));
				}

				// The JSON round trip maps value names onto members of T by name, and the same
				// text is what gets written to localFile.
				string jsonFd = JsonConvert.SerializeObject(dict);
				// The file write has its own try, so a failed write is ignored and T is still
				// built.
				try
				{
					// also write to a local config file for further bridging reference
					if(!string.IsNullOrEmpty(localFile))
						File.WriteAllText(localFile, jsonFd);
				}
				catch (Exception) {  }
				
				result.Result = JsonConvert.DeserializeObject<T>(jsonFd);
            }
			catch (Exception ex) { result.SetErrors(ex); }
			return result;
        }

		/// <summary>
		/// Returns default value of the requested registry key or empty string
		/// </summary>
		public static SrxResult<string> GetDefaultValue(string branch) => GetValue(branch, "");
		

		/// <summary>
		/// Returns value of the requested registry key or empty string
		/// </summary>
		public static SrxResult<string> GetValue(string branch, string valueName)
		{
			// Result starts as empty, so off Windows the caller gets an empty string with no
			// error.
			SrxResult<string> resp = new SrxResult<string>(){Result = ""};
			try
			{
				if (IsWindows)
				{
					Dictionary<string, object> tagVals = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
					using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(branch, false))
					{
						if (rk == null)
						{
							resp.SetLastError(GarratroError.E_BADPARAM);
							return resp;
						}
						rk.GetValueNames().ToList().ForEach(s => tagVals.Add(s.Trim(), rk.GetValue(s)));
					}
					// A non-string value, such as a DWORD, fails this cast and is reported through
					// the catch as an exception.
					resp.Result = (string)(tagVals.ContainsKey(valueName) ? tagVals[valueName] : "");
				}
			}
			catch (Exception ex) { resp.SetErrors(ex);  }
			return resp;
		}

		/// <summary>
		/// Sets a valueName with valueData in an existing registry key branch.
		/// </summary>
		public static SrxResult<string> SetValue(string branch, string valueName, string valueData)
		{
			// Result echoes the requested data even when nothing was written, so check the errors
			// rather than Result.
			SrxResult<string> resp = new SrxResult<string> () { Result = valueData };
			try
			{
				if (IsWindows)
				{
					// Opened writable, and only an existing branch is used. Nothing is created
					// here, and lacking write rights throws into the catch.
					using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(branch, true))
					{
						if (rk == null)
						{
							resp.SetLastError(GarratroError.E_BADPARAM);
							return resp;
						}
						rk.SetValue(valueName, valueData);
					}
				}
			}
			catch (Exception ex) { resp.SetErrors(ex); }
			return resp;
		}


		/// <summary>
		/// Get the value of the subkey for the provides branch in the Registry.
		/// </summary>
		public static SrxResult<List<string>> GetKeysFromRegistry(string branch, string? localFile = null)
		{
			SrxResult<List<string>> result = new SrxResult<List<string>>();
			try
			{
				// This method has no IsWindows check. On other platforms the registry call throws,
				// and the catch stores that as an error.
				using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(branch, false))
				{ // open branch and make sure it exists
					// A branch that exists but has no subkeys is reported the same as a missing
					// one.
					if (rk == null || rk.SubKeyCount == 0) // nothing in branch
					{
						result.SetLastError(GarratroError.E_BADPARAM);
						return result;
					}
					rk.GetSubKeyNames().ToList().ForEach(s => result.Result.Add(s.Trim()));
				}
				// Unlike LoadBranch, a failed write here lands in the outer catch and sets errors
				// even though Result already holds the keys.
				if (!string.IsNullOrEmpty(localFile))
				{
					string jsonFd = JsonConvert.SerializeObject(result.Result);
					File.WriteAllText(localFile, jsonFd);
				}
			}
			catch (Exception ex) { result.SetErrors(ex); }
			return result;
		}
	}	// End class
}
