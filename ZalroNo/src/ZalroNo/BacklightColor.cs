/*
 * Models a backlight color as three channel step indices from 0 to 3 plus a level, turning the
 * indices into RGB through a four-entry lookup table; level 0 reads as black.
 */
using System;
using System.Windows.Forms;
using System.Drawing;


namespace ZalroNo
{
    public class BacklightColor
    {

        private byte[] _valueSteps = { 0x00, 0X72, 0XAB, 0XFF };

        private byte _maxValue = 3;
        private byte _maxLevel = 5;

        private byte _r = 0;
        private byte _g = 0;
        private byte _b = 0;
        private byte _level = 0;

        public byte[] ValueSteps
        {
            get { return _valueSteps; }
        }

        public byte R
        {
            // At level 0 the getter returns 0 whatever index is stored, and RgbColor and the copy
            // constructor both read through it.
            get { if (_level == 0) return 0; else return _r; }
            // Clamps to _maxValue, so assigning 7 stores 3 and the index stays inside _valueSteps.
            set { _r = (byte)Math.Min(value, _maxValue); }
        }
        public byte G
        {
            get { if (_level == 0) return 0; else return _g; }
            set { _g = (byte)Math.Min(value, _maxValue); }
        }
        public byte B
        {
            get { if (_level == 0) return 0; else return _b; }
            set { _b = (byte)Math.Min(value, _maxValue); }
        }

        public Color RgbColor
        {
            get
            {
                // With R=2, G=0, B=3 and a nonzero level this gives Color.FromArgb(0xAB, 0x00,
                // 0xFF).
                return Color.FromArgb(_valueSteps[R], _valueSteps[G], _valueSteps[B]);
            }
        }

        public byte Level
        {
            get { return _level; }
            set { _level = value; }
        }

        public BacklightColor(byte r, byte g, byte b, byte level)
        {
            this.R = r;
            this.G = g;
            this.B = b;
            this.Level = level;
        }

        public BacklightColor()
        {
        }

        public BacklightColor(BacklightColor other)
        {
            if (other == null) return;
            R = other.R;
            G = other.G;
            B = other.B;
            Level = other.Level;
        }

    }
}
