using System;
using UnityEngine;


using static SiemensLOGODriver;
using static DriverManager;



namespace FactoryIO.Scripting
{
    public class SiemensLOGOProxy : SiemensProxy
    {
        private SiemensLOGODriver _driver;

        internal SiemensLOGOProxy(SiemensLOGODriver driver) : base(driver)
        {
            this._driver = driver;
        }

        public int plc_type
        {
            get
            {
                return (int)this._driver.Type;
            }
            set
            {
                this._driver.Type = (PLCType)value;
            }
        }

        internal bool write_discrete_to_variable_memory
        {
            get
            {
                return this._driver.WriteDiscreteToVariableMemory;
            }
            set
            {
                this._driver.WriteDiscreteToVariableMemory = value;
            }
        }

        internal bool write_numeric_to_variable_memory
        {
            get
            {
                return this._driver.WriteNumericToVariableMemory;
            }
            set
            {
                this._driver.WriteNumericToVariableMemory = value;
            }
        }

        internal float scale_factor
        {
            get
            {
                return this._driver.ScaleFactor;
            }
            set
            {
                this._driver.ScaleFactor = value;
            }
        }
    }
}
