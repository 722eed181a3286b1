using System.Collections.Generic;
using System;
using UnityEngine;

using static DriverManager;


namespace FactoryIO.Scripting
{
	public class DriversProxy
	{
		private DriverManager _driverManager;
		private Dictionary<Driver, DriverBaseProxy> _driverProxies;

		public AdvantechProxy advantech_4704;
		public AdvantechProxy advantech_4750;
		public AllenBradleyProxy allen_bradley_logix5000;
		public AllenBradleyProxy allen_bradley_micro800;
		public AllenBradleyMicroLogixProxy allen_bradley_micrologix;
		public AllenBradleyProxy allen_bradley_slc5;
		public AutomgenProxy automgen;
        public ControlIOProxy controlio;
        public DORRERIXProxy dorrerix;
        public ModbusTCPServerProxy modbustcp_server;
		public ModbusTCPClientProxy modbustcp_client;
		public OPCClientDAProxy opc_client;
		public SiemensLOGOProxy siemens_logo;
		public SiemensS7300S7400Proxy siemens_s7300_s7400;
		public SiemensS71200S71500Proxy siemens_s71200_s71500;
		public S7PLCSIMProxy siemens_s7plcsim;

        internal DriversProxy(DriverManager driverManager)
		{
			this._driverManager = driverManager;

			this._driverProxies = new Dictionary<Driver, DriverBaseProxy>()
			{
				{ Driver.Advantech4704, advantech_4704 = new AdvantechProxy(driverManager.Advantech4704Driver) },
				{ Driver.Advantech4750, advantech_4750 = new AdvantechProxy(driverManager.Advantech4750Driver) },
				{ Driver.AllenBradleyLogix5000, allen_bradley_logix5000 = new AllenBradleyProxy(driverManager.AllenBradleyLogix5000) },
				{ Driver.AllenBradleyMicro800, allen_bradley_micro800 = new AllenBradleyProxy(driverManager.AllenBradleyMicro800) },
				{ Driver.AllenBradleyMicroLogix, allen_bradley_micrologix = new AllenBradleyMicroLogixProxy(driverManager.AllenBradleyMicroLogix) },
				{ Driver.AllenBradleySLC5, allen_bradley_slc5 = new AllenBradleyProxy(driverManager.AllenBradleySLC5) },
				{ Driver.Automgen, automgen = new AutomgenProxy(driverManager.AutomgenDriver) },
                { Driver.ControlIO, controlio = new ControlIOProxy(driverManager.ControlIODriver) },
                { Driver.DORRERIX, dorrerix = new DORRERIXProxy(driverManager.DORRERIXDriver) },
                { Driver.ModbusTCPClient, modbustcp_client = new ModbusTCPClientProxy(driverManager.ModbusTCPClientDriver) },
                { Driver.ModbusTCPServer, modbustcp_server = new ModbusTCPServerProxy(driverManager.ModbusTCPServerDriver) },
                { Driver.OPCClientDA, opc_client = new OPCClientDAProxy(driverManager.OPCClientDADriver) },
				{ Driver.SiemensLOGOTCP, siemens_logo = new SiemensLOGOProxy(driverManager.SiemensLOGOTCPDriver) },
				{ Driver.SiemensS7300S7400TCP, siemens_s7300_s7400 = new SiemensS7300S7400Proxy(driverManager.SiemensS7300S7400TCPDriver) },
				{ Driver.SiemensS71200S71500TCP, siemens_s71200_s71500 = new SiemensS71200S71500Proxy(driverManager.SiemensS71200S71500TCPDriver) },
				{ Driver.SiemensS7PLCSIM, siemens_s7plcsim = new S7PLCSIMProxy(driverManager.SiemensS7PLCSIMDriver) }
			};
		}

		internal void set(int driver_index)
		{
			if (Enum.IsDefined(typeof(Driver), driver_index) == false)
			{
				Debug.Log("Driver index not valid.");
				return;
			}

			var driver = (Driver)driver_index;
			this._driverManager.DesiredDriver = driver;

			if (driver == this._driverManager.CurrentDriver)
			{
				return;
			}

			this._driverManager.CurrentDriver = driver;

			Debug.Log($"Driver changed to {Localization.Get("$DW_DRIVER_" + current)}");
		}

		public bool sdk
		{
			get
			{
				return this._driverManager.OpenDriver.enabled;
			}
			set
			{
				this._driverManager.OpenDriver.enabled = value;
			}
		}

		public void apply_current_mapping_to_all()
		{
			var driverProxy = current_proxy as GenericDriverProxy;

			if (driverProxy == null)
			{
				this._driverManager.Console.Write("Operation not valid on the current driver.");
				return;
			}

			// Assign the current driver's mapping to all drivers
			foreach (var dp in this._driverProxies.Values)
			{
				var driverProxyToUpdate = dp as GenericDriverProxy;
				if (driverProxyToUpdate != null && driverProxy != driverProxyToUpdate)
				{
					// Make sure that all arrays have the same size
					if (driverProxyToUpdate.bit_input_count < driverProxy.bit_input_count)
					{
						driverProxyToUpdate.bit_input_count = driverProxy.bit_input_count;
					}

					for (int i = 0; i < driverProxy.bit_input_array.Length && i < driverProxyToUpdate.bit_input_array.Length; i++)
					{
						driverProxyToUpdate.set_bit_input(i, driverProxy.bit_input_array[i]);
					}

					if (driverProxyToUpdate.bit_output_count < driverProxy.bit_output_count)
					{
						driverProxyToUpdate.bit_output_count = driverProxy.bit_output_count;
					}

					for (int i = 0; i < driverProxy.bit_output_array.Length && i < driverProxyToUpdate.bit_output_array.Length; i++)
					{
						driverProxyToUpdate.set_bit_output(i, driverProxy.bit_output_array[i]);
					}

					if (driverProxyToUpdate.int_input_count < driverProxy.int_input_count)
					{
						driverProxyToUpdate.int_input_count = driverProxy.int_input_count;
					}

					for (int i = 0; i < driverProxy.int_input_array.Length && i < driverProxyToUpdate.int_input_array.Length; i++)
					{
						driverProxyToUpdate.set_int_input(i, driverProxy.int_input_array[i]);
					}

					if (driverProxyToUpdate.int_output_count < driverProxy.int_output_count)
					{
						driverProxyToUpdate.int_output_count = driverProxy.int_output_count;
					}

					for (int i = 0; i < driverProxy.int_output_array.Length && i < driverProxyToUpdate.int_output_array.Length; i++)
					{
						driverProxyToUpdate.set_int_output(i, driverProxy.int_output_array[i]);
					}

					if (driverProxyToUpdate.float_input_count < driverProxy.float_input_count)
					{
						driverProxyToUpdate.float_input_count = driverProxy.float_input_count;
					}

					for (int i = 0; i < driverProxy.float_input_array.Length && i < driverProxyToUpdate.float_input_array.Length; i++)
					{
						driverProxyToUpdate.set_float_input(i, driverProxy.float_input_array[i]);
					}

					if (driverProxyToUpdate.float_output_count < driverProxy.float_output_count)
					{
						driverProxyToUpdate.float_output_count = driverProxy.float_output_count;
					}

					for (int i = 0; i < driverProxy.float_output_array.Length && i < driverProxyToUpdate.float_output_array.Length; i++)
					{
						driverProxyToUpdate.set_float_output(i, driverProxy.float_output_array[i]);
					}

					if (driverProxyToUpdate.numeric_input_count < driverProxy.numeric_input_count)
					{
						driverProxyToUpdate.numeric_input_count = driverProxy.numeric_input_count;
					}

					for (int i = 0; i < driverProxy.numeric_input_array.Length && i < driverProxyToUpdate.numeric_input_array.Length; i++)
					{
						driverProxyToUpdate.set_numeric_input(i, driverProxy.numeric_input_array[i]);
					}

					if (driverProxyToUpdate.numeric_output_count < driverProxy.numeric_output_count)
					{
						driverProxyToUpdate.numeric_output_count = driverProxy.numeric_output_count;
					}

					for (int i = 0; i < driverProxy.numeric_output_array.Length && i < driverProxyToUpdate.numeric_output_array.Length; i++)
					{
						driverProxyToUpdate.set_numeric_output(i, driverProxy.numeric_output_array[i]);
					}
				}
			}
		}

		public bool alt_ipc
		{
			get
			{
				return this._driverManager.UseAltIPC;
			}
			set
			{
				this._driverManager.UseAltIPC = value;
                this._driverManager.UpdateCurrentDriver();
            }
		}

		internal DriverBaseProxy current_proxy
		{
			get
			{
				this._driverProxies.TryGetValue(this._driverManager.CurrentDriver, out var driverProxy);
				return driverProxy;
			}
		}

		internal string current
		{
			get
			{
				return this._driverManager.CurrentDriver.ToString();
			}
		}

		internal int current_index
		{
			get
			{
				return (int)this._driverManager.CurrentDriver;
			}
		}

		internal void export_mapping_internal()
		{
			this._driverManager.ExportMapping(null, true);
		}

		public void export_mapping()
		{
			export_mapping(null);
		}

		public void export_mapping(string fileName)
		{
			this._driverManager.ExportMapping(fileName, false);
		}
	}
}
