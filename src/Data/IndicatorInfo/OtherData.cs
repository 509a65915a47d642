/*
 * Plain holders for indicator settings and outputs: numeric and boolean parameters with display
 * names, a named text output that notifies WPF bindings when its Value changes, a line style
 * choice, and a filled area described by two indices.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace ChartSellaVik.Data.IndicatorInfo
{
    public class TextOutput : INotifyPropertyChanged
    {
        public bool Display = false;
        public string Value
        {
            get { return _value; }
            set
            {
                // Strings compare by value, so assigning the same text raises no PropertyChanged
                // and a binding refreshes only on a real change.
                if (value != _value)
                {
                    _value = value;
                    OnPropertyChanged("Value");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the event is null, and nothing is raised.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public string Name = "";
        private string _value = "";
    }

    /// <summary>
    /// Min, Max and Increment describe the range and step for an editor. Nothing here clamps Value
    /// to them.
    /// </summary>
    public class NumParam
    {
        public string Name { get; set; }
        public double Value { get; set; }
        public double Min { get; set; }
        public double Max { get; set; }
        public double Increment { get; set; }
        public Type Type { get; set; }
        public bool Editable { get; set; } = true;
    }

    public class BoolParam
    {
        public string Name { get; set; }
        public bool Value { get; set; }
        public bool Editable { get; set; } = true;
    }

    public enum LineType { Line, Dots, Bar }

    public class Area
    {
        public string Name = "";
        public bool doFillHigh = true;
        public bool doFillLow = false;
        public int HighIndex = 0;
        public int LowIndex = 0;
    }
}
