using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Collections.Generic;

using static DriverManager;


namespace FactoryIO.Scripting
{
    public class SiemensProxy : GenericDriverProxy
    {
        private SiemensDriver _driver;

        internal SiemensProxy(SiemensDriver driver) : base(driver)
        {
            this._driver = driver;
        }

        internal List<string> get_all_active_network_adapter()
        {
            return this._driver.GetAllActiveNetworkAdapter();
        }

        public string ip_address
        {
            get
            {
                return this._driver.IPAddress;
            }
            set
            {
                this._driver.IPAddress = value;
            }
        }

        public string network_adapter
        {
            get
            {
                return this._driver.NetworkAdapter;
            }
            set
            {
                this._driver.NetworkAdapter = value;
            }
        }

        internal bool di_uses_variable_memory
        {
            get
            {
                return this._driver.DIUsesVariableMemory;
            }
        }

        internal bool ai_uses_variable_memory
        {
            get
            {
                return this._driver.AIUsesVariableMemory;
            }
        }

        internal bool do_uses_variable_memory
        {
            get
            {
                return this._driver.DOUsesVariableMemory;
            }
        }

        internal bool ao_uses_variable_memory
        {
            get
            {
                return this._driver.AOUsesVariableMemory;
            }
        }

        public int default_digital_input_offset
        {
            get
            {
                return this._driver.DefaultDIOffset;
            }
        }

        public int default_digital_output_offset
        {
            get
            {
                return this._driver.DefaultDOOffset;
            }
        }

        public int default_analog_input_offset
        {
            get
            {
                return this._driver.DefaultAIOffset;
            }
        }

        public int default_analog_output_offset
        {
            get
            {
                return this._driver.DefaultAOOffset;
            }
        }
    }
}
