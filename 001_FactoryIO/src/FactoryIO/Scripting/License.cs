using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace FactoryIO.Scripting
{
	/// <summary>
	/// Defines the license data.
	/// </summary>
	public class LicenseData
	{
		public enum LicenseType 
		{
			Beta,
			Trial, 
			Demo,
			NodeLocked,
			Rehostable,
			Floating
		}

		public const string NoLicenseFound = "No license found.";
		public const string HwLicenseFound = "Hardware license found:";
		public const string HwLicenseRemoved = "Hardware license removed.";
		public const string SwLicenseFound = "License found:";

		public const string Permanent = "permanent";
		public const string EmptyField = "-";
		public const string TrialLabel = " (Trial)";
		public const string NotApplicable = "n/a";

		public LicenseData()
		{
			// Every field starts at its placeholder value, so GetDisplayText has no null fields to
			// format.
			Reset();
		}

		/// <summary>
		/// Null or empty input is replaced by emptyValue, so copies never carry null strings into
		/// display text.
		/// </summary>
		string CopyString(string value, string emptyValue)
		{
			if (string.IsNullOrEmpty(value))
				return emptyValue;
            
			return string.Copy(value);
		}

		public LicenseData(bool isHardware) : this()
		{
			this.IsHardware = isHardware;
		}

		/// <summary>
		/// Message goes through its setter again, so a copied message ending in a letter would gain
		/// a full stop; Reset is not called, so every field is set explicitly here.
		/// </summary>
		public LicenseData(LicenseData original)
		{
			this.OptionsDriver = original.OptionsDriver;
			this.HideLockedDrivers = original.HideLockedDrivers;
			this.EditionLabel = CopyString(original.EditionLabel, EmptyField);
			this.Valid = original.Valid;
			this.ExpirationDate = CopyString(original.ExpirationDate, EmptyField);
			this.ExpirationDays = original.ExpirationDays;
			this.Type = original.Type;
			this.Server = CopyString(original.Server, NotApplicable);
			this.Message = CopyString(original.Message, EmptyField);
			this.Version = CopyString(original.Version, EmptyField);
			this.IsHardware = original.IsHardware;
		}

		public int OptionsDriver
		{
			get;
			set;
		}

		public bool HideLockedDrivers
		{
			get;
			set;
		}

		public string EditionLabel
		{
			get;
			set;
		}

		public bool Valid
		{
			get;
			set;
		}

		public string ExpirationDate
		{
			get;
			set;
		}

		public int ExpirationDays
		{
			get;
			set;
		}

		public LicenseType Type
		{
			get;
			set;
		}

		public string Server
		{
			get;
			set;
		}

		string message = string.Empty;
		public string Message
		{
			get { return message; }
			set 
			{
				message = value;
				// A trailing full stop is added only when the last character is a letter, so "No
				// license found." is stored unchanged while "License expired" becomes "License
				// expired.". Assigning null throws here.
				if (message.Length > 0 && Char.IsLetter(message, message.Length - 1))
					message += ".";
			}
		}

		public string Version
		{
			get;
			set;
		}

		public bool IsHardware
		{
			get;
			// Set only through the constructor, so one object never switches between hardware and
			// software display.
			private set;
		}

		public void Reset()
		{
			OptionsDriver = 0;
			HideLockedDrivers = false;
			EditionLabel = EmptyField;
			Valid = false;
			ExpirationDate = EmptyField;
			ExpirationDays = 0;
			Type = LicenseType.NodeLocked;
			Server = NotApplicable;
			Message = NoLicenseFound;
			Version = EmptyField;
		}

		public string GetDisplayText()
		{
			StringBuilder sb = new StringBuilder();

			if (IsHardware)
			{
				sb.AppendLine(Message);
				sb.AppendLine(string.Empty);
			
				sb.AppendLine(string.Format("{0}: {1}", Localization.Get("$DW_Edition"), EditionLabel));
				sb.AppendLine(string.Format("{0}: {1}", Localization.Get("$LICENSE_Details_ExpirationDate"), ExpirationDate));
				sb.AppendLine(string.Format("{0}: {1}", Localization.Get("$LICENSE_Details_UptoVersion"), Version));
				sb.AppendLine(string.Format("{0}: {1}", Localization.Get("$LICENSE_Details_Server"), Server));
			}
			else
			{
				sb.AppendLine(Message);
				sb.AppendLine(string.Empty);

				sb.AppendLine(string.Format("{0}: {1}", Localization.Get("$DW_Edition"), EditionLabel));
				// The day count is shown only for positive values; zero or negative shows the date
				// alone. Hardware licences never show the count.
				if (ExpirationDays > 0)
					sb.AppendLine(string.Format("{0}: {1} ({2} days)", Localization.Get("$LICENSE_Details_ExpirationDate"), ExpirationDate, ExpirationDays));
				else
					sb.AppendLine(string.Format("{0}: {1}", Localization.Get("$LICENSE_Details_ExpirationDate"), ExpirationDate));
				sb.AppendLine(string.Format("{0}: {1}", Localization.Get("$LICENSE_Details_UptoVersion"), Version));
				sb.AppendLine(string.Format("{0}: {1}", Localization.Get("$LICENSE_Details_Server"), Server));
			}

			return sb.ToString();
		}
	}

	public class LicenseEventArgs : EventArgs
	{
		public LicenseEventArgs(LicenseData data)
		{
			// A copy is taken so later changes to the source LicenseData do not affect handlers
			// holding these arguments.
			Data = new LicenseData(data);
		}
		
		public LicenseData Data { get; set; }
	}

	public class SGLock
	{
		public enum ProductID
		{
			Starter = 10,
			Siemens = 11,
			AllenBradley = 12,
			ModbusAndOPC = 13,
			Automgen = 14,
			DORRERIX = 15,
			Ultimate = 16,
			Schneider = 17
		} 

		public const int SGL_SUCCESS							= 0;
		public const int SGL_DGL_NOT_FOUND						= 1;
		public const int SGL_LPT_BUSY							= 2;
		public const int SGL_LPT_OPEN_ERROR						= 3;
		public const int SGL_NO_LPT_PORT_FOUND					= 4;
		public const int SGL_AUTHENTICATION_REQUIRED			= 5;
		public const int SGL_AUTHENTICATION_FAILED				= 6;
		public const int SGL_FUNCTION_NOT_SUPPORTED				= 7;
		public const int SGL_PARAMETER_INVALID					= 8;
		public const int SGL_SIGNATURE_INVALID					= 9;
		public const int SGL_USB_BUSY							= 10;

		// Config lock series
		// Lock read configuration
		public const int SGL_READ_CONFIG_LOCK_INFO				= 0;
		public const int SGL_CONFIG_LOCK_SERIES_2				= 1;
		public const int SGL_CONFIG_LOCK_SERIES_3				= 2;
		public const int SGL_CONFIG_LOCK_SERIES_4				= 3;
		// Lock read configuration: Interface
		public const int SGL_CONFIG_INTERFACE_USB				= 0;
		public const int SGL_CONFIG_INTERFACE_LPT				= 1;

		[DllImport("sglw.dll")]
		public static extern uint SglAuthentA([Out] uint[] AuhtentCode,
			[In] [Out] uint[] AppRandNum,
			[In] uint[] LibRandNum);

		[DllImport("sglw.dll")]
		public static extern uint SglAuthentB([Out] uint[] LibRandNum);

		[DllImport("sglw.dll")]
		public static extern uint SglSearchLock([Out] uint ProductId);

		[DllImport("sglw.dll")]
		public static extern uint SglReadSerialNumber([Out] uint ProductId,
			[In] uint[] SerialNumber);

		[DllImport("sglw.dll")]
		public static extern uint SglReadProductId([In] uint[] ProductIdPtr);

		[DllImport("sglw.dll")]
		public static extern uint SglWriteProductId([Out] uint OldProductId,
			[Out] uint NewProductId);

		[DllImport("sglw.dll")]
		public static extern uint SglReadConfig([Out] uint ProductId,
			[Out] uint Category,
			[In] uint[] Data);

		[DllImport("sglw.dll")]
		public static extern uint SglReadData([Out] uint ProductId,
			[Out] uint Address,
			[Out] uint Count,
			[In] uint[] Data);

		[DllImport("sglw.dll")]
		public static extern uint SglWriteData([Out] uint ProductId,
			[Out] uint Address,
			[Out] uint Count,
			[In] uint[] Data);

		[DllImport("sglw.dll")]
		public static extern uint SglReadCounter([Out] uint ProductId,
			[Out] uint CntNum,
			[In] uint[] Data);

		[DllImport("sglw.dll")]
		public static extern uint SglWriteCounter([Out] uint ProductId,
			[Out] uint CntNum,
			[Out] uint Data);

		[DllImport("sglw.dll")]
		public static extern uint SglCryptLock([Out] uint ProductId,
			[Out] uint KeyNum,
			[Out] uint CryptMode,
			[Out] uint BlockCnt,
			[In] uint[] Data);

		[DllImport("sglw.dll")]
		public static extern uint SglWriteKey([Out] uint ProductId,
			[Out] uint KeyNum,
			[In] uint[] Key);

		static bool doChallengeResponse10 = true;
		static bool doChallengeResponse11 = true;
		static bool doChallengeResponse12 = true;
		static bool doChallengeResponse13 = true;
		static bool doChallengeResponse14 = true;
		static bool doChallengeResponse15 = true;
		static bool doChallengeResponse16 = true;
		static bool doChallengeResponse17 = true;
		static bool passChallengeResponse10 = false;
		static bool passChallengeResponse11 = false;
		static bool passChallengeResponse12 = false;
		static bool passChallengeResponse13 = false;
		static bool passChallengeResponse14 = false;
		static bool passChallengeResponse15 = false;
		static bool passChallengeResponse16 = false;
		static bool passChallengeResponse17 = false;

		static UInt32 NextRandom()
		{
			byte[] bytes = new byte[4];
			using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
				rng.GetBytes(bytes);
			// The top bit is cleared, so every challenge word lies in 0..0x7FFFFFFF. A fresh
			// generator is created per call and disposed at once.
			return BitConverter.ToUInt32(bytes, 0) & 0x7FFFFFFF;
		}

		/// <summary>
		/// Returns true only when SglAuthent reports SGL_SUCCESS; the array passed supplies 8 words
		/// for the library and 4 for the local TEA key.
		/// </summary>
		public static bool Authenticate()
		{
			uint t = SglAuthent(new uint[]{
				0x00000000,
				0x00000000,
				0x00000000,
				0x00000000,
				0x00000000,
				0x00000000,
				0x00000000,
				0x00000000,
				0x00000000,
				0x00000000,
				0x00000000,
				0x00000000
			});
			
			if (t == SGL_SUCCESS)
				return true;
			else
				return false;
		}

		// Perform a key-based TEA challenge/response mechanism
		// Arguments:
		//   id: product ID of the target key __without license bit__
		// Return value:
		//	 'true' if authentication succeeded, 'false' if authentication 
		//   failed for any reason
		public static bool ChallengeResponseAuthentication(UInt32 id)
		{
			UInt32 [] encrypedData 	= new uint[2] { 0, 0 };
			UInt32 [] expectedData 	= new uint[2] { 0, 0 };
			UInt32 [] originalData 	= new uint[2] { NextRandom(), NextRandom() };
			// PLEASE NOTE: This key should not be the same as the one used for program
			// authentication. It is recommended to use different keys for different
			// applications that use the TEA challenge/response mechanism
			UInt32 [] key = new uint[4] { 0x00000000, 0x00000000, 0x00000000, 0x00000000 };

			encrypedData[0] = originalData[0];
			encrypedData[1] = originalData[1];
			// A non-success status from the dongle counts as failure before any comparison is
			// made.
			if (SGLock.SglCryptLock(id, 0, 0, 1, encrypedData) != SGLock.SGL_SUCCESS)
				return false;
			
			SGLock.SglTeaEncipher(originalData, expectedData, key);

			// compare result
			if ((encrypedData[0] != expectedData[0]) || 
				(encrypedData[1] != expectedData[1]))
				return false;

			// challenge/response successfull
			return true;
		}		

		/// <summary>
		/// Returns true only when the key for productID is found and its challenge/response has
		/// passed; state is static and shared across all callers.
		/// </summary>
		public static bool Check(ProductID productID)
		{
			uint t = SglSearchLock((uint)productID);
			// Any status other than success or not-found, such as a busy port, is also treated as
			// no licence.
			if (t == SGL_DGL_NOT_FOUND) 
			{
				return false;
			}
			else if (t == SGL_SUCCESS)
			{
				// Each product runs the challenge/response only on its first successful search in
				// this process; the result is cached in the matching pass flag and reused by later
				// calls, so a key plugged in after a failed challenge keeps failing until restart.
				if (productID == ProductID.Starter && doChallengeResponse10)
				{
					doChallengeResponse10 = false;
					passChallengeResponse10 = ChallengeResponseAuthentication(productID);
				}
		
				if (productID == ProductID.Siemens && doChallengeResponse11)
				{
					doChallengeResponse11 = false;
					passChallengeResponse11 = ChallengeResponseAuthentication(productID);
				}

				if (productID == ProductID.AllenBradley && doChallengeResponse12)
				{
					doChallengeResponse12 = false;
					passChallengeResponse12 = ChallengeResponseAuthentication(productID);
				}

				if (productID == ProductID.ModbusAndOPC && doChallengeResponse13)
				{
					doChallengeResponse13 = false;
					passChallengeResponse13 = ChallengeResponseAuthentication(productID);
				}

				if (productID == ProductID.Automgen && doChallengeResponse14)
				{
					doChallengeResponse14 = false;
					passChallengeResponse14 = ChallengeResponseAuthentication(productID);
				}

				if (productID == ProductID.DORRERIX && doChallengeResponse15)
				{
					doChallengeResponse15 = false;
					passChallengeResponse15 = ChallengeResponseAuthentication(productID);
				}

				if (productID == ProductID.Ultimate && doChallengeResponse16)
				{
					doChallengeResponse16 = false;
					passChallengeResponse16 = ChallengeResponseAuthentication(productID);
				}			

				if (productID == ProductID.Schneider && doChallengeResponse17)
				{
					doChallengeResponse17 = false;
					passChallengeResponse17 = ChallengeResponseAuthentication(productID);
				}		

				// The cached result is applied even when the challenge was run on an earlier call,
				// so a found key alone is not enough.
				if (productID == ProductID.Starter && !passChallengeResponse10)
					return false;

				if (productID == ProductID.Siemens && !passChallengeResponse11)
					return false;
			
				if (productID == ProductID.AllenBradley && !passChallengeResponse12)
					return false;
			
				if (productID == ProductID.ModbusAndOPC && !passChallengeResponse13)
					return false;
			
				if (productID == ProductID.Automgen && !passChallengeResponse14)
					return false;
			
				if (productID == ProductID.DORRERIX && !passChallengeResponse15)
					return false;
			
				if (productID == ProductID.Ultimate && !passChallengeResponse16)
					return false;
			
				if (productID == ProductID.Schneider && !passChallengeResponse17)
					return false;

				return true;
			}
			else
			{
				return false;
			}
		}

		// Perform a product-associated TEA challenge/response mechanism
		// Arguments:
		//   productID: product ID of the target key __without license bit__
		// Return value:
		//	 'true' if authentication succeeded, 'false' if authentication 
		//   failed for any reason
		public static bool ChallengeResponseAuthentication(ProductID productID)
		{
			UInt32 [] encrypedData 	= new uint[2] { 0, 0 };
			UInt32 [] expectedData 	= new uint[2] { 0, 0 };
			UInt32 [] originalData 	= new uint[2] { NextRandom(), NextRandom() };
			// PLEASE NOTE: This key should not be the same as the one used for program
			// authentication. It is recommended to use different keys for different
			// applications that use the TEA challenge/response mechanism
			UInt32 [] key = new uint[4] { 0x00000000, 0x00000000, 0x00000000, 0x00000000 };

			encrypedData[0] = originalData[0];
			encrypedData[1] = originalData[1];
			// The status of SglCryptLock is not checked here; the outcome rests only on whether
			// the returned block equals the locally computed one.
			SGLock.SglCryptLock((uint)productID, 0, 0, 1, encrypedData);
			SGLock.SglTeaEncipher(originalData, expectedData, key);

			// compare result
			if ((encrypedData[0] != expectedData[0]) || 
				(encrypedData[1] != expectedData[1]))
				return false;

			// challenge/response successfull
			return true;
		}

		/// <summary>
		/// AuthentCode must hold at least 12 words: the first 8 go to SglAuthentA and the last 4
		/// form the TEA key used on this side. Fewer words throws IndexOutOfRangeException. Any
		/// failing step returns SGL_AUTHENTICATION_FAILED rather than the library's own code.
		/// </summary>
		public static UInt32 SglAuthent([Out] uint[] AuthentCode)
		{
			UInt32 t;
			UInt32 [] AppRandNum = new uint[2];
			UInt32 [] EncrypedAppRandNum = new uint[2];
			UInt32 [] LibRandNum = new uint[2];
			UInt32 [] key = new uint[8];
			UInt32 [] destkey = new uint[4];

			for (t = 0; t < 8; t++)
			{
				key[t] = AuthentCode[t];
			}

			for (t = 0; t < 4; t++)
			{
				destkey[t] = AuthentCode[t + 8];
			}

			// complete authentication
			// application (this process) creates two random numbers
			AppRandNum[0] = NextRandom();
			AppRandNum[1] = NextRandom();

			EncrypedAppRandNum[0] = AppRandNum[0];
			EncrypedAppRandNum[1] = AppRandNum[1];

			// library encrypts w/ symmetric 2^128 algorithm (TEA)
			// These two numbers are passed as input to the library function using the standard
			//  function call
			t = SglAuthentA(key, EncrypedAppRandNum, LibRandNum);
			if (t != SGL_SUCCESS)
				return SGL_AUTHENTICATION_FAILED;

			// then the library returns two more random numbers, one of which is just the two
			//  AppRandNumbers encrypted using the application's key
			// The library returns its random pair of encrypted data and also the encrypted data
			//  passed to the function for authentication using the standard function
			//  return parameters
			SglTeaEncipher(AppRandNum, AppRandNum, destkey);
			if ((AppRandNum[0] != EncrypedAppRandNum[0]) || 
				(AppRandNum[1] != EncrypedAppRandNum[1]))
			{
				return SGL_AUTHENTICATION_FAILED;
			}

			// The application (this process) then encrypts these two and calls library function
			SglTeaEncipher(LibRandNum, LibRandNum, destkey);
			t = SglAuthentB(LibRandNum);
			
			if (t != SGL_SUCCESS)
				return SGL_AUTHENTICATION_FAILED;
			
			return SGL_SUCCESS;
		}

		public static void SglTeaEncipher([In] uint[] InData, [Out] uint[] OutData, [In] uint[] Key)
		{
			// Both halves are read into locals before any write, so InData and OutData may be the
			// same array, as SglAuthent does.
			UInt32 y = InData[0];
			UInt32 z = InData[1];
			UInt32 sum = 0;
			const UInt32 delta = 0x9E3779B9;
			UInt32 n = 32;
			UInt32 a = Key[0];
			UInt32 b = Key[1];
			UInt32 c = Key[2];
			UInt32 d = Key[3];

			// Each pass is one TEA cycle updating both halves, so 32 passes give the usual 64
			// Feistel rounds. The dongle must use the same count for results to match.
			while ((n-- > 0))
			{
				sum += delta;
				// All arithmetic is unsigned 32-bit and wraps on overflow, which TEA relies on; in
				// a checked context these additions would throw instead.
				y += (((z << 4) + a) ^ (z + sum) ^ ((z >> 5) + b));
				z += (((y << 4) + c) ^ (y + sum) ^ ((y >> 5) + d));
			}
			
			OutData[0] = y;
			OutData[1] = z;
		}

		public static void SglTeaDecipher([In] uint[] InData, [Out] uint[] OutData, [In] uint[] Key)
		{
			UInt32 y = InData[0];
			UInt32 z = InData[1];
			// Decryption starts from the sum left after 32 rounds of encryption: 0x9E3779B9 * 32
			// wrapped to 32 bits gives 0xC6EF3720, and each round subtracts delta to walk back to
			// zero.
			UInt32 sum = 0xC6EF3720;
			const UInt32 delta = 0x9E3779B9;
			UInt32 n = 32;
			UInt32 a = Key[0];
			UInt32 b = Key[1];
			UInt32 c = Key[2];
			UInt32 d = Key[3];

			while ((n-- > 0))
			{
				// The halves are undone in the reverse order of SglTeaEncipher, z before y, with
				// the same key words paired the same way; swapping the order makes decryption give
				// the wrong block.
				z -= (((y << 4) + c) ^ (y + sum) ^ ((y >> 5) + d));
				y -= (((z << 4) + a) ^ (z + sum) ^ ((z >> 5) + b));
				sum -= delta;
			}
			
			OutData[0] = y;
			OutData[1] = z;
		}
	}

	/// <summary>
	/// Same interface as SGLock but bound to sglw32.dll.
	/// </summary>
	public class SGLock32
	{
		public enum ProductID
		{
			Starter = 10,
			Siemens = 11,
			AllenBradley = 12,
			ModbusAndOPC = 13,
			Automgen = 14,
			DORRERIX = 15,
			Ultimate = 16,
			Schneider = 17
		} 

		public const int SGL_SUCCESS							= 0;
		public const int SGL_DGL_NOT_FOUND						= 1;
		public const int SGL_LPT_BUSY							= 2;
		public const int SGL_LPT_OPEN_ERROR						= 3;
		public const int SGL_NO_LPT_PORT_FOUND					= 4;
		public const int SGL_AUTHENTICATION_REQUIRED			= 5;
		public const int SGL_AUTHENTICATION_FAILED				= 6;
		public const int SGL_FUNCTION_NOT_SUPPORTED				= 7;
		public const int SGL_PARAMETER_INVALID					= 8;
		public const int SGL_SIGNATURE_INVALID					= 9;
		public const int SGL_USB_BUSY							= 10;

		// Config lock series
		// Lock read configuration
		public const int SGL_READ_CONFIG_LOCK_INFO				= 0;
		public const int SGL_CONFIG_LOCK_SERIES_2				= 1;
		public const int SGL_CONFIG_LOCK_SERIES_3				= 2;
		public const int SGL_CONFIG_LOCK_SERIES_4				= 3;
		// Lock read configuration: Interface
		public const int SGL_CONFIG_INTERFACE_USB				= 0;
		public const int SGL_CONFIG_INTERFACE_LPT				= 1;

		[DllImport("sglw32.dll")]
		public static extern UInt32 SglAuthentA([Out] UInt32[] AuhtentCode,
			[In] [Out] UInt32[] AppRandNum,
			[In] UInt32[] LibRandNum);

		[DllImport("sglw32.dll")]
		public static extern UInt32 SglAuthentB([Out] UInt32[] LibRandNum);

		[DllImport("sglw32.dll")]
		public static extern UInt32 SglSearchLock([Out] UInt32 ProductId);

		[DllImport("sglw32.dll")]
		public static extern UInt32 SglReadSerialNumber([Out] UInt32 ProductId,
			[In] UInt32[] SerialNumber);

		[DllImport("sglw32.dll")]
		public static extern UInt32 SglReadProductId([In] UInt32[] ProductIdPtr);

		[DllImport("sglw32.dll")]
		public static extern UInt32 SglWriteProductId([Out] UInt32 OldProductId,
			[Out] UInt32 NewProductId);

		[DllImport("sglw32.dll")]
		public static extern UInt32 SglReadConfig([Out] UInt32 ProductId,
			[Out] UInt32 Category,
			[In] UInt32[] Data);

		[DllImport("sglw32.dll")]
		public static extern UInt32 SglReadData([Out] UInt32 ProductId,
			[Out] UInt32 Address,
			[Out] UInt32 Count,
			[In] UInt32[] Data);

		[DllImport("sglw32.dll")]
		public static extern UInt32 SglWriteData([Out] UInt32 ProductId,
			[Out] UInt32 Address,
			[Out] UInt32 Count,
			[In] UInt32[] Data);

		[DllImport("sglw32.dll")]
		public static extern UInt32 SglReadCounter([Out] UInt32 ProductId,
			[Out] UInt32 CntNum,
			[In] UInt32[] Data);

		[DllImport("sglw32.dll")]
		public static extern UInt32 SglWriteCounter([Out] UInt32 ProductId,
			[Out] UInt32 CntNum,
			[Out] UInt32 Data);

		[DllImport("sglw32.dll")]
		public static extern UInt32 SglCryptLock([Out] UInt32 ProductId,
			[Out] UInt32 KeyNum,
			[Out] UInt32 CryptMode,
			[Out] UInt32 BlockCnt,
			[In] UInt32[] Data);

		[DllImport("sglw32.dll")]
		public static extern UInt32 SglWriteKey([Out] UInt32 ProductId,
			[Out] UInt32 KeyNum,
			[In] UInt32[] Key);

		static UInt32 NextRandom()
		{
			byte[] bytes = new byte[4];
			using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
				rng.GetBytes(bytes);
			return BitConverter.ToUInt32(bytes, 0) & 0x7FFFFFFF;
		}

		public static bool Authenticate()
		{
			uint t = SglAuthent(new uint[]{
				0x00000000,
				0x00000000,
				0x00000000,
				0x00000000,
				0x00000000,
				0x00000000,
				0x00000000,
				0x00000000,
				0x00000000,
				0x00000000,
				0x00000000,
				0x00000000
			});
			
			if (t == SGL_SUCCESS)
				return true;
			else
				return false;
		}

		// Perform a key-based TEA challenge/response mechanism
		// Arguments:
		//   id: product ID of the target key __without license bit__
		// Return value:
		//	 'true' if authentication succeeded, 'false' if authentication 
		//   failed for any reason
		public static bool ChallengeResponseAuthentication(UInt32 id)
		{
			UInt32 [] encrypedData 	= new uint[2] { 0, 0 };
			UInt32 [] expectedData 	= new uint[2] { 0, 0 };
			UInt32 [] originalData 	= new uint[2] { NextRandom(), NextRandom() };
			// PLEASE NOTE: This key should not be the same as the one used for program
			// authentication. It is recommended to use different keys for different
			// applications that use the TEA challenge/response mechanism
			UInt32 [] key = new uint[4] { 0x00000000, 0x00000000, 0x00000000, 0x00000000 };

			encrypedData[0] = originalData[0];
			encrypedData[1] = originalData[1];
			if (SGLock32.SglCryptLock(id, 0, 0, 1, encrypedData) != SGLock32.SGL_SUCCESS)
				return false;
			
			SGLock32.SglTeaEncipher(originalData, expectedData, key);

			// compare result
			if ((encrypedData[0] != expectedData[0]) || 
				(encrypedData[1] != expectedData[1]))
				return false;

			// challenge/response successfull
			return true;
		}		

		public static bool Check(ProductID productID)
		{
			uint t = SglSearchLock((uint)productID);
			if (t == SGL_DGL_NOT_FOUND) 
			{
				return false;
			}
			else if (t == SGL_SUCCESS)
			{
				// Unlike SGLock.Check, this version repeats the challenge on every call and caches
				// nothing.
				return ChallengeResponseAuthentication(productID);
			}
			else
			{
				return false;
			}
		}

		// Perform a product-associated TEA challenge/response mechanism
		// Arguments:
		//   productID: product ID of the target key __without license bit__
		// Return value:
		//	 'true' if authentication succeeded, 'false' if authentication 
		//   failed for any reason
		public static bool ChallengeResponseAuthentication(ProductID productID)
		{
			UInt32 [] encrypedData 	= new uint[2] { 0, 0 };
			UInt32 [] expectedData 	= new uint[2] { 0, 0 };
			UInt32 [] originalData 	= new uint[2] { NextRandom(), NextRandom() };
			// PLEASE NOTE: This key should not be the same as the one used for program
			// authentication. It is recommended to use different keys for different
			// applications that use the TEA challenge/response mechanism
			UInt32 [] key = new uint[4] { 0x00000000, 0x00000000, 0x00000000, 0x00000000 };

			encrypedData[0] = originalData[0];
			encrypedData[1] = originalData[1];
			SGLock32.SglCryptLock((uint)productID, 0, 0, 1, encrypedData);
			SGLock32.SglTeaEncipher(originalData, expectedData, key);

			// compare result
			if ((encrypedData[0] != expectedData[0]) || 
				(encrypedData[1] != expectedData[1]))
				return false;

			// challenge/response successfull
			return true;
		}

		public static UInt32 SglAuthent([Out] UInt32[] AuthentCode)
		{
			UInt32 t;
			UInt32 [] AppRandNum = new uint[2];
			UInt32 [] EncrypedAppRandNum = new uint[2];
			UInt32 [] LibRandNum = new uint[2];
			UInt32 [] key = new uint[8];
			UInt32 [] destkey = new uint[4];

			for (t = 0; t < 8; t++)
			{
				key[t] = AuthentCode[t];
			}

			for (t = 0; t < 4; t++)
			{
				destkey[t] = AuthentCode[t + 8];
			}

			// complete authentication
			// application (this process) creates two random numbers
			AppRandNum[0] = NextRandom();
			AppRandNum[1] = NextRandom();

			EncrypedAppRandNum[0] = AppRandNum[0];
			EncrypedAppRandNum[1] = AppRandNum[1];

			// library encrypts w/ symmetric 2^128 algorithm (TEA)
			// These two numbers are passed as input to the library function using the standard
			//  function call
			t = SglAuthentA(key, EncrypedAppRandNum, LibRandNum);
			if (t != SGL_SUCCESS)
				return SGL_AUTHENTICATION_FAILED;

			// then the library returns two more random numbers, one of which is just the two
			//  AppRandNumbers encrypted using the application's key
			// The library returns its random pair of encrypted data and also the encrypted data
			//  passed to the function for authentication using the standard function
			//  return parameters
			SglTeaEncipher(AppRandNum, AppRandNum, destkey);
			if ((AppRandNum[0] != EncrypedAppRandNum[0]) || 
				(AppRandNum[1] != EncrypedAppRandNum[1]))
			{
				return SGL_AUTHENTICATION_FAILED;
			}

			// The application (this process) then encrypts these two and calls library function
			SglTeaEncipher(LibRandNum, LibRandNum, destkey);
			t = SglAuthentB(LibRandNum);
			
			if (t != SGL_SUCCESS)
				return SGL_AUTHENTICATION_FAILED;
			
			return SGL_SUCCESS;
		}

		public static void SglTeaEncipher([In] uint[] InData, [Out] uint[] OutData, [In] uint[] Key)
		{
			UInt32 y = InData[0];
			UInt32 z = InData[1];
			UInt32 sum = 0;
			const UInt32 delta = 0x9E3779B9;
			UInt32 n = 32;
			UInt32 a = Key[0];
			UInt32 b = Key[1];
			UInt32 c = Key[2];
			UInt32 d = Key[3];

			while ((n-- > 0))
			{
				sum += delta;
				y += (((z << 4) + a) ^ (z + sum) ^ ((z >> 5) + b));
				z += (((y << 4) + c) ^ (y + sum) ^ ((y >> 5) + d));
			}
			
			OutData[0] = y;
			OutData[1] = z;
		}

		public static void SglTeaDecipher([In] uint[] InData, [Out] uint[] OutData, [In] uint[] Key)
		{
			UInt32 y = InData[0];
			UInt32 z = InData[1];
			UInt32 sum = 0xC6EF3720;
			const UInt32 delta = 0x9E3779B9;
			UInt32 n = 32;
			UInt32 a = Key[0];
			UInt32 b = Key[1];
			UInt32 c = Key[2];
			UInt32 d = Key[3];

			while ((n-- > 0))
			{
				z -= (((y << 4) + c) ^ (y + sum) ^ ((y >> 5) + d));
				y -= (((z << 4) + a) ^ (z + sum) ^ ((z >> 5) + b));
				sum -= delta;
			}
			
			OutData[0] = y;
			OutData[1] = z;
		}
	}
}
