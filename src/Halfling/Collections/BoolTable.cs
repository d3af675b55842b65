using System;
using System.Collections.Generic;

namespace Halfling.Collections
{
    /// <summary>
    /// Class for quickly determining whether a particular index is a positive.
    /// </summary>
    public class BoolTable
    {
        private readonly List<BoolRange> _ranges = new List<BoolRange>();

        /// <summary>
        /// Initializes a new instance of the <see cref="BoolTable"/> class.
        /// </summary>
        public BoolTable()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BoolTable"/> class.
        /// </summary>
        public BoolTable(params int[] initialPositives)
        {
            if (initialPositives == null) { throw new ArgumentNullException("initialPositives"); }
            foreach (var p in initialPositives)
            {
                this.SetValue(p, true);
            }
        }

        /// <summary>
        /// Gets or sets whether a particular index is a positive or a negative.
        /// </summary>
        /// <param name="index">Index of the element.</param>
        /// <returns>Whether that element is a positive (true) or negative (false).</returns>
        public bool this[int index]
        {
            get { return this.GetValue(index); }
            set { this.SetValue(index, value); }
        }

        public void SetValues(int[] indices, bool val)
        {
            if (indices == null) { throw new ArgumentNullException("indices"); }
            foreach (int index in indices)
            {
                this.SetValue(index, val);
            }
        }

        public void SetRange(int low, int high, bool val)
        {
            for (int i = low; i <= high; ++i)
            {
                this.SetValue(i, val);
            }
        }

        private bool GetValue(int index)
        {
            for (int i = 0; i <= _ranges.Count - 1; ++i)
            {
                var range = _ranges[i];
                if (index < range.Low) { return false; }
                else if (index <= range.High) { return true; }
            }

            // Didn't find it
            return false;
        }

        private void SetValue(int index, bool val)
        {
            if (val)
            {
                for (int i = 0; i < _ranges.Count; ++i)
                {
                    var range = _ranges[i];
                    if (index < range.Low)
                    {
                        // Check if either adjacent range touches this index
                        if (i > 0)
                        {
                            var prev = _ranges[i - 1];
                            if (prev.High == index - 1)
                            {
                                if (range.Low == index + 1)
                                {
                                    prev.High = range.High;
                                    _ranges.RemoveAt(i);
                                }
                                else
                                {
                                    prev.High = index;
                                }
                                return;
                            }
                        }

                        // Check if the following element is adjacent and extend that one outward
                        if (range.Low == index + 1)
                        {
                            range.Low = index;
                            return;
                        }

                        // Otherwise create a new range for this index
                        var newRange = new BoolRange()
                        {
                            Low = index,
                            High = index
                        };
                        _ranges.Insert(i, newRange);
                        return;
                    }
                    else if (index <= range.High)
                    {
                        return;
                    }

                    continue;
                }

                // Check if the last element is adjacent and extend that one outward
                if (_ranges.Count > 0)
                {
                    var last = _ranges[_ranges.Count - 1];
                    if (last.High == index - 1)
                    {
                        last.High = index;
                        return;
                    }
                }

                // Otherwise this index needs its own range.
                _ranges.Add(new BoolRange()
                {
                    Low = index,
                    High = index
                });
            }
            else
            {
                for (int i = 0; i < _ranges.Count; ++i)
                {
                    var range = _ranges[i];
                    if (index < range.Low)
                    {
                        return;
                    }
                    else if (index <= range.High)
                    {
                        if (range.Low == range.High)
                        {
                            _ranges.RemoveAt(i);
                        }
                        else
                        {
                            if (index == range.Low)
                            {
                                // Shrink front
                                range.Low = index + 1;
                            }
                            else if (index == range.High)
                            {
                                // Shrink end
                                range.High = index - 1;
                            }
                            else
                            {
                                // Split
                                var newRange = new BoolRange()
                                {
                                    Low = range.Low,
                                    High = index - 1
                                };
                                _ranges.Insert(i, newRange);
                                range.Low = index + 1;
                            }
                        }
                    }
                    else
                    {
                        continue;
                    }
                }
            }
        }

        private class BoolRange
        {
            public int Low;
            public int High;
        }
    }
}
