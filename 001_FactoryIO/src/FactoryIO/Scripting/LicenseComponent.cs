using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using CloudLicensing;
using UnityEngine;

namespace FactoryIO.Scripting
{
	/// <summary>
	/// The licence component on the Scripting object. It asks the licence dongle first, then the licence server
	/// client (standalone, then floating with the share code); Data and the per-driver flags follow what they grant.
	/// Without a licence every flag is false.
	/// </summary>
	public class License : MonoBehaviour
	{
		private static readonly Regex ShareCodeLine = new Regex(@"^\s*license\.share_code\s*=\s*r?['""](?<code>[^'""]*)['""]\s*$");

		public event EventHandler<LicenseEventArgs> LicenseChanged;
		public event EventHandler<LicenseEventArgs> ShowLicense;
		public event EventHandler<LicenseEventArgs> ShowActivate;
		public event EventHandler<LicenseEventArgs> ShowActivateTrial;
		public event EventHandler<LicenseEventArgs> ShowDeactivate;
		public event EventHandler<LicenseMessageEventArgs> ShowWorking;
		public event EventHandler<LicenseMessageEventArgs> ShowMessage;

		public LicenseData Data { get; private set; } = new LicenseData();
		public CLIC CLICStandalone { get; private set; }
		public CLIC CLICFloating { get; private set; }
		public Console Console { get; private set; }
		public bool LogEnabled { get; set; }
		public string ShareCode { get; set; } = string.Empty;

		public bool OpenDriverUnlocked => Unlocked(DriverManager.Driver.Open);
		public bool AltMemoryMapUnlocked => Unlocked(DriverManager.Driver.Open);
		public bool Advantech4704DriverUnlocked => Unlocked(DriverManager.Driver.Advantech4704);
		public bool Advantech4750DriverUnlocked => Unlocked(DriverManager.Driver.Advantech4750);
		public bool Advantech4704and4750DriverUnlocked => Unlocked(DriverManager.Driver.Advantech4704and4750);
		public bool AllenBradleyLogix5000Unlocked => Unlocked(DriverManager.Driver.AllenBradleyLogix5000);
		public bool AllenBradleyMicro800Unlocked => Unlocked(DriverManager.Driver.AllenBradleyMicro800);
		public bool AllenBradleyMicroLogixUnlocked => Unlocked(DriverManager.Driver.AllenBradleyMicroLogix);
		public bool AllenBradleySLC5Unlocked => Unlocked(DriverManager.Driver.AllenBradleySLC5);
		public bool AutomgenDriverUnlocked => Unlocked(DriverManager.Driver.Automgen);
		public bool ControlIODriverUnlocked => Unlocked(DriverManager.Driver.ControlIO);
		public bool DORRERIXDriverUnlocked => Unlocked(DriverManager.Driver.DORRERIX);
		public bool ModbusTCPClientDriverUnlocked => Unlocked(DriverManager.Driver.ModbusTCPClient);
		public bool ModbusTCPServerDriverUnlocked => Unlocked(DriverManager.Driver.ModbusTCPServer);
		public bool OPCClientDAUnlocked => Unlocked(DriverManager.Driver.OPCClientDA);
		public bool SiemensLOGOTCPUnlocked => Unlocked(DriverManager.Driver.SiemensLOGOTCP);
		public bool SiemensS7300TCPUnlocked => Unlocked(DriverManager.Driver.SiemensS7300TCP);
		public bool SiemensS7400TCPUnlocked => Unlocked(DriverManager.Driver.SiemensS7400TCP);
		public bool SiemensS7300S7400TCPUnlocked => Unlocked(DriverManager.Driver.SiemensS7300S7400TCP);
		public bool SiemensS71200TCPUnlocked => Unlocked(DriverManager.Driver.SiemensS71200TCP);
		public bool SiemensS71500TCPUnlocked => Unlocked(DriverManager.Driver.SiemensS71500TCP);
		public bool SiemensS71200S71500TCPUnlocked => Unlocked(DriverManager.Driver.SiemensS71200S71500TCP);
		public bool SiemensS7PLCSIMUnlocked => Unlocked(DriverManager.Driver.SiemensS7PLCSIM);

		/// <summary>
		/// None passes with any valid licence (it stands for the Open driver); a driver passes when the licence holds any
		/// of its bits.
		/// </summary>
		public bool DriverUnlocked(DriverManager.Driver driver)
		{
			return driver == DriverManager.Driver.None ? Data.Valid && Application.genuine : Unlocked(driver);
		}

		private bool Unlocked(DriverManager.Driver driver)
		{
			return Data.Valid && Application.genuine && (Data.OptionsDriver & (int)driver) != 0;
		}

		void Awake()
		{
			Console = GetComponent<Console>();
			CLICStandalone = new CLIC(false);
			CLICFloating = new CLIC(true);
		}

		void Start()
		{
			Refresh();
		}

		/// <summary>
		/// Asks the dongle, then the licence server client, and raises LicenseChanged with the result.
		/// </summary>
		private void Refresh()
		{
			LicenseData data = ReadDongle();
			if (!data.Valid)
			{
				data = new LicenseData(false);
				if (CLICStandalone.Validate() || (!string.IsNullOrEmpty(ShareCode) && CLICFloating.Validate()))
					data.Valid = true;
				else
					data.Message = CLICStandalone.Message;
			}

			Data = data;
			Log(Data.Message);
			LicenseChanged?.Invoke(this, new LicenseEventArgs(Data));
			if (Data.Valid)
				ShowLicense?.Invoke(this, new LicenseEventArgs(Data));
			else
				ShowActivate?.Invoke(this, new LicenseEventArgs(Data));
		}

		/// <summary>
		/// The dongle's products, each unlocking its drivers. No dongle library or no dongle gives an invalid licence.
		/// </summary>
		private static LicenseData ReadDongle()
		{
			var data = new LicenseData(true);
			try
			{
				bool authenticated = Environment.Is64BitProcess ? SGLock.Authenticate() : SGLock32.Authenticate();
				if (!authenticated)
					return data;

				foreach (SGLock.ProductID product in Enum.GetValues(typeof(SGLock.ProductID)))
				{
					bool found = Environment.Is64BitProcess ? SGLock.Check(product) : SGLock32.Check((SGLock32.ProductID)product);
					if (!found)
						continue;

					data.Valid = true;
					data.OptionsDriver |= (int)DriversOf(product);
					data.EditionLabel = product.ToString();
					data.Message = LicenseData.HwLicenseFound;
				}
			}
			catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException || e is BadImageFormatException)
			{
				data.Message = LicenseData.NoLicenseFound;
			}
			return data;
		}

		private static DriverManager.Driver DriversOf(SGLock.ProductID product)
		{
			switch (product)
			{
				case SGLock.ProductID.Starter: return DriverManager.Driver.Open;
				case SGLock.ProductID.Siemens: return DriverManager.Driver.SiemensLOGOTCP | DriverManager.Driver.SiemensS7300S7400TCP | DriverManager.Driver.SiemensS71200S71500TCP | DriverManager.Driver.SiemensS7PLCSIM;
				case SGLock.ProductID.AllenBradley: return DriverManager.Driver.AllenBradleyLogix5000 | DriverManager.Driver.AllenBradleyMicro800 | DriverManager.Driver.AllenBradleyMicroLogix | DriverManager.Driver.AllenBradleySLC5;
				case SGLock.ProductID.ModbusAndOPC: return DriverManager.Driver.ModbusTCPClient | DriverManager.Driver.ModbusTCPServer | DriverManager.Driver.OPCClientDA;
				case SGLock.ProductID.Automgen: return DriverManager.Driver.Automgen;
				case SGLock.ProductID.DORRERIX: return DriverManager.Driver.DORRERIX;
				case SGLock.ProductID.Schneider: return DriverManager.Driver.ModbusTCPClient;
				case SGLock.ProductID.Ultimate: return (DriverManager.Driver)(-1);
				default: return DriverManager.Driver.None;
			}
		}

		public Task Activate(string key) => Run(() => CLICStandalone.Activate(key), CLICStandalone);

		public Task ActivateTrial() => Run(() => CLICStandalone.ActivateTrial(), CLICStandalone);

		public Task Deactivate() => Run(() => CLICStandalone.Deactivate(), CLICStandalone);

		public Task Checkout() => Run(() => CLICFloating.Checkout(), CLICFloating);

		/// <summary>
		/// Runs a licence server request off the main thread, then reports its message and reads the licence again.
		/// </summary>
		private async Task Run(Func<bool> request, CLIC client)
		{
			ShowWorking?.Invoke(this, new LicenseMessageEventArgs(Localization.Get("$LICENSE_Working")));
			await Task.Run(request);
			ShowMessage?.Invoke(this, new LicenseMessageEventArgs(client.Message));
			Refresh();
		}

		private void Log(string message)
		{
			if (LogEnabled)
				Debug.Log("License: " + message);
		}

		public string ToCommandLines()
		{
			StringBuilder commandLines = new StringBuilder();
			commandLines.AppendLine($"license.log_enabled = {LogEnabled}");
			commandLines.AppendLine($"license.share_code = '{ShareCode}'");
			return commandLines.ToString();
		}

		/// <summary>
		/// Hands each share code that the auto.cfg files of the three folders set to the floating licence client.
		/// </summary>
		public static void ProcessShareCodeOnAutoCfgFiles(string programDataPath, string executablePath, string filesPath)
		{
			foreach (string folder in new[] { programDataPath, executablePath, filesPath })
			{
				string file = Path.Combine(folder, "auto.cfg");
				if (!File.Exists(file))
					continue;

				foreach (string line in File.ReadAllLines(file))
				{
					Match match = ShareCodeLine.Match(line);
					if (!match.Success || match.Groups["code"].Value.Length == 0)
						continue;

					var client = new CLIC(true);
					client.Checkout();
					Debug.Log("License: " + client.Message);
				}
			}
		}
	}
}
