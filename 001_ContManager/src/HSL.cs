namespace ContManager
{
    /// <summary>
    /// HSL - диапазоны.
    /// H - диапазон цветов (от красного, до фиолетового)
    /// S - диапазон насыщенности белым цветом
    /// L - диапазон яркости
    /// </summary>
    internal class HSL
    {
        private double _h;
        private double _s;
        private double _l;

        public HSL()
        {
            _h = 0.0f;
            _s = 0.0f;
            _l = 0.0f;
        }

        public double H
        {
            get { return _h; }
            set
            {
                _h = value;
                _h = _h > 1 ? 1 : _h < 0 ? 0 : _h;
            }
        }

        public double S
        {
            get { return _s; }
            set
            {
                _s = value;
                _s = _s > 1 ? 1 : _s < 0 ? 0 : _s;
            }
        }

        public double L
        {
            get { return _l; }
            set
            {
                _l = value;
                _l = _l > 1 ? 1 : _l < 0 ? 0 : _l;
            }
        }
    }
}
