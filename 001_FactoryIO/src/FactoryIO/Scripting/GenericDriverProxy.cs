using UnityEngine;


using static DriverManager;



namespace FactoryIO.Scripting
{
	public abstract class GenericDriverProxy : DriverBaseProxy
	{
		private GenericDriver _driver;

        internal GenericDriverProxy(GenericDriver driver) : base(driver)
		{
			this._driver = driver;
		}

		internal override void connect()
		{
			this._driver.Connect();
		}

		internal override void disconnect()
		{
            this._driver.Disconnect();
		}

		internal int clamp_bit_input_count(int value)
		{
			return this._driver.ClampBitInputCount(value);
		}

		internal int clamp_bit_output_count(int value)
		{
            return this._driver.ClampBitOutputCount(value);
        }

		internal int clamp_float_input_count(int value)
		{
            return this._driver.ClampFloatInputCount(value);
        }

		internal int clamp_float_output_count(int value)
		{
            return this._driver.ClampFloatOutputCount(value);
        }

		internal int clamp_int_input_count(int value)
		{
            return this._driver.ClampIntInputCount(value);
        }

		internal int clamp_int_output_count(int value)
		{
            return this._driver.ClampIntOutputCount(value);
        }

		internal int clamp_numeric_input_count(int value)
		{
            return this._driver.ClampNumericInputCount(value);
        }

		internal int clamp_numeric_output_count(int value)
		{
            return this._driver.ClampNumericOutputCount(value);
        }

		internal int clamp_bit_input_offset(int value)
		{
            return this._driver.ClampBitInputOffset(value);
        }

		internal int clamp_bit_output_offset(int value)
		{
            return this._driver.ClampBitOutputOffset(value);
        }

		internal int clamp_float_input_offset(int value)
		{
            return this._driver.ClampFloatInputOffset(value);
        }

		internal int clamp_float_output_offset(int value)
		{
            return this._driver.ClampFloatOutputOffset(value);
        }

		internal int clamp_int_input_offset(int value)
		{
            return this._driver.ClampIntInputOffset(value);
        }

		internal int clamp_int_output_offset(int value)
		{
            return this._driver.ClampIntOutputOffset(value);
        }

        internal int clamp_numeric_input_offset(int value)
		{
            return this._driver.ClampNumericInputOffset(value);
        }

        internal int clamp_numeric_output_offset(int value)
		{
            return this._driver.ClampNumericOutputOffset(value);
        }

		internal int bit_input_count
		{
			get
			{
                return this._driver.BitInputCount;
			}
			set
			{
				this._driver.BitInputCount = value;
			}
		}

		internal int bit_output_count
		{
			get
			{
				return this._driver.BitOutputCount;
			}
			set
			{
				this._driver.BitOutputCount = value;
			}
		}

		internal int float_input_count
		{
			get
			{
				return this._driver.FloatInputCount;
			}
			set
			{
				this._driver.FloatInputCount = value;
			}
		}

		internal int float_output_count
		{
			get
			{
				return this._driver.FloatOutputCount;
			}
			set
			{
				this._driver.FloatOutputCount = value;
			}
		}

		internal int int_input_count
		{
			get
			{
                return this._driver.IntInputCount;
			}
			set
			{
				this._driver.IntInputCount = value;
			}
		}

		internal int int_output_count
		{
			get
			{
				return this._driver.IntOutputCount;
			}
			set
            {
                this._driver.IntOutputCount = value;
			}
		}

        internal int numeric_input_count
		{
            get
			{
                return this._driver.NumericInputCount;
			}
            set
			{
                this._driver.NumericInputCount = value;
			}
		}

        internal int numeric_output_count
		{
			get
			{
				return this._driver.NumericOutputCount;
			}
			set
            {
                this._driver.NumericOutputCount = value;
			}
		}

		internal int bit_input_offset
		{
			get
			{
				return this._driver.BitInputOffset;
			}
			set
            {
                this._driver.BitInputOffset = value;
			}
		}

		internal int bit_output_offset
		{
			get
			{
                return this._driver.BitOutputOffset;
			}
			set
			{
				this._driver.BitOutputOffset = value;
			}
		}

		internal int float_input_offset
		{
			get
			{
                return this._driver.FloatInputOffset;
			}
			set
			{
				this._driver.FloatInputOffset = value;
			}
		}

		internal int float_output_offset
		{
			get
			{
                return this._driver.FloatOutputOffset;
			}
			set
			{
                this._driver.FloatOutputOffset = value;
			}
		}

		internal int int_input_offset
		{
			get
			{
				return this._driver.IntInputOffset;
			}
			set
			{
				this._driver.IntInputOffset = value;
			}
		}

		internal int int_output_offset
		{
			get
			{
                return this._driver.IntOutputOffset;
			}
			set
			{
				this._driver.IntOutputOffset = value;
			}
		}

        internal int numeric_input_offset
		{
			get
			{
                return this._driver.NumericInputOffset;
			}
			set
			{
				this._driver.NumericInputOffset = value;
			}
		}

        internal int numeric_output_offset
		{
			get
			{
				return this._driver.NumericOutputOffset;
			}
			set
			{
                this._driver.NumericOutputOffset = value;
			}
		}

        internal void set_bit_input(int driver_index, BitIO bitInput)
        {
			this._driver.ChangeBitInput(driver_index, bitInput);
        }

        internal void set_bit_output(int driver_index, BitIO bitOutput)
        {
			this._driver.ChangeBitOutput(driver_index, bitOutput);
        }

        internal void set_float_input(int driver_index, FloatIO floatInput)
        {
			this._driver.ChangeFloatInput(driver_index, floatInput);
        }

        internal void set_float_output(int driver_index, FloatIO floatOutput)
        {
			this._driver.ChangeFloatOutput(driver_index, floatOutput);
        }

        internal void set_int_input(int driver_index, IntIO intInput)
        {
			this._driver.ChangeIntInput(driver_index, intInput);
        }

        internal void set_int_output(int driver_index, IntIO intOutput)
        {
			this._driver.ChangeIntOutput(driver_index, intOutput);
        }

        internal void set_numeric_input(int driver_index, PointIO numericInput)
        {
			this._driver.ChangeNumericInput(driver_index, numericInput);
        }

        internal void set_numeric_output(int driver_index, PointIO numericOutput)
        {
			this._driver.ChangeNumericOutput(driver_index, numericOutput);
        }

        internal BitIO[] bit_input_array
		{
            get
			{
                return this._driver.BitInputArray;
			}
		}

		internal BitIO[] bit_output_array
		{
			get
			{
				return this._driver.BitOutputArray;
			}
		}

		internal FloatIO[] float_input_array
		{
			get
			{
				return this._driver.FloatInputArray;
			}
		}

		internal FloatIO[] float_output_array
		{
			get
			{
				return this._driver.FloatOutputArray;
			}
		}

		internal IntIO[] int_input_array
		{
			get
			{
                return this._driver.IntInputArray;
			}
		}

		internal IntIO[] int_output_array
		{
			get
			{
                return this._driver.IntOutputArray;
			}
		}

		internal PointIO[] numeric_input_array
		{
            get
			{
				return this._driver.NumericInputArray;
			}
		}

		internal PointIO[] numeric_output_array
		{
            get
			{
                return this._driver.NumericOutputArray;
			}
		}

        internal bool get_to_write_bit_value(int index)
        {
            return index <= (this._driver.ToWriteBitValues.Length - 1) && this._driver.ToWriteBitValues[index];
        }

        internal bool get_to_read_bit_value(int index)
        {
            return index <= (this._driver.ToReadBitValues.Length - 1) && this._driver.ToReadBitValues[index];
        }

        internal float get_to_write_float_value(int index)
        {
            if (index <= (this._driver.ToWriteFloatValues.Length - 1))
            {
                return this._driver.ToWriteFloatValues[index];
            }

            return 0;
        }

        internal float get_to_read_float_value(int index)
        {
            if (index <= (this._driver.ToReadFloatValues.Length - 1))
            {
                return this._driver.ToReadFloatValues[index];
            }

            return 0;
        }

        internal int get_to_write_int_value(int index)
        {
            if (index <= (this._driver.ToWriteIntValues.Length - 1))
            {
                return this._driver.ToWriteIntValues[index];
            }

            return 0;
        }

        internal int get_to_read_int_value(int index)
        {
            if (index <= (this._driver.ToReadIntValues.Length - 1))
            {
                return this._driver.ToReadIntValues[index];
            }

            return 0;
        }

        internal float get_to_write_numeric_value(int index)
        {
            if (index <= (this._driver.ToWriteNumericValues.Length - 1))
            {
                return this._driver.ToWriteNumericValues[index];
            }

            return 0;
        }

        internal float get_to_read_numeric_value(int index)
        {
            if (index <= (this._driver.ToReadNumericValues.Length - 1))
            {
                return this._driver.ToReadNumericValues[index];
            }

            return 0;
        }
    }
}
