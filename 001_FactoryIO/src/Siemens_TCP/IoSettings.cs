/*
 * Describes where the PC's digital and analog channels sit in PLC memory and keeps one value array
 * for each kind. The count setters allocate the arrays: digital arrays are rounded up to whole
 * bytes, so a DICount of 10 gives (10 + 7) / 8 = 2 bytes and a DIValues array of 16 entries.
 * Analog arrays get one Int16 per channel. Setting a count to a new value replaces its array, so
 * any earlier values are lost. Setting the same value keeps the array as it is.
 */
using System;

namespace Siemens_TCP
{
    public class IoSettings
    {
        private int diCount = 0;
        private int doCount = 0;
        private int aiCount = 0;
        private int aoCount = 0;

        public int DIStartAddress { get; set; }

        public int DICount
        {
            get
            {
                return this.diCount;
            }
            set
            {
                // The constructor assigns 0 while diCount is already 0, so this early return fires
                // and DIValues stays null until a nonzero count is set. The same holds for the
                // other three arrays.
                if (value == this.diCount) return;
                
                int byteCount = (value + 7) / 8;
                this.DIValues = new bool[byteCount * 8];
                this.diCount = value;
            }
        }

        public int DIByteCount
        {
            get
            {
                // Recomputes from DICount rather than from the array, so it always matches the
                // setter's rounding, for example 8 gives 1 and 9 gives 2.
                return (this.DICount + 7) / 8;
            }
        }

        public bool[] DIValues { get; private set; }

        public int DOStartAddress { get; set; }

        public int DOCount
        {
            get
            {
                return this.doCount;
            }
            set
            {
                if (value == this.doCount) return;

                int byteCount = (value + 7) / 8;
                this.DOValues = new bool[byteCount * 8];
                this.doCount = value;
            }
        }

        public int DOByteCount
        {
            get
            {
                return (this.DOCount + 7) / 8;
            }
        }

        public bool[] DOValues { get; private set; }

        public int AIStartAddress { get; set; }

        public int AICount
        {
            get
            {
                return this.aiCount;
            }
            set
            {
                if (value == this.aiCount) return;

                // Create an array of "Int16" places.
                this.AIValues = new Int16[value];
                this.aiCount = value;
            }
        }

        public Int16[] AIValues { get; private set; }

        public int AOStartAddress { get; set; }

        public int AOCount
        {
            get
            {
                return this.aoCount;
            }
            set
            {
                if (value == this.aoCount) return;

                // Create an array of "Int16" places.
                this.AOValues = new Int16[value];
                this.aoCount = value;
            }
        }

        public Int16[] AOValues { get; private set; }

        public IoSettings()
        {
            // Only the analog start addresses get a default; the digital start addresses stay at
            // 0.
            AIStartAddress = 100;
            AOStartAddress = 100;
            DICount = 0;
            DOCount = 0;
            AOCount = 0;
            AICount = 0;
        }
    }
}
