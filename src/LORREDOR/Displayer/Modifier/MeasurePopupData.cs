/*
 * Holds one float measure for a popup editor and converts it to and from text by the unit string
 * given at construction. "mm" formats as metric millimetres, "°" as an angle with one decimal, and
 * any other unit as imperial inches. Assigning text parses it, stores the result unless it is NaN,
 * and then raises OnPropertyChanged. DegreePopupData fixes the unit to degrees.
 */
using System;

namespace LORREDOR.Displayer.Modifier
{
    public class MeasurePopupData : IInspectable
    {
        string m_measureUnit;

        float m_measure;
    
        public float Measure
        {
            get
            {
                return m_measure;
            }
            set
            {
                m_measure = value;
            }
        }

        /// <summary>
        /// Text form of the measure. With the unit "°", 12.345 reads back as "12.3°", using the
        /// current culture's decimal separator.
        /// </summary>
        public string sMeasure
        {
            get
            {
                if (m_measureUnit == "mm")
                {
                    return LORREDOR.Utils.MathUtils.FormatLengthMetric(m_measure, LORREDOR.Utils.MathUtils.MetricLengthFormat.Millimeters, false, false);
                }
                else if (m_measureUnit == "°")
                {
                    return m_measure.ToString("F1") + m_measureUnit;
                }

                return LORREDOR.Utils.MathUtils.FormatLengthImperial(m_measure, false, LORREDOR.Utils.MathUtils.ImperialLengthFormat.Inches);
            }
            set
            {
                float length;

                // Only the degree unit tries a plain float parse. If that parse fails, degrees
                // fall through to ParseLengthToMeters with Imperial, because only "mm" selects
                // Metric.
                if(m_measureUnit != "°" || !float.TryParse(value, out length))
                {
                    length = LORREDOR.Utils.MathUtils.ParseLengthToMeters(value, m_measureUnit == "mm" ? LORREDOR.Utils.UnitSystem.Metric : LORREDOR.Utils.UnitSystem.Imperial);
                }

                // A NaN result counts as a rejected input: the stored measure stays as it was and
                // no event is raised.
                if (!float.IsNaN(length))
                {
                    m_measure = length;

                    if (OnPropertyChanged != null)
                    {
                        // Listeners get null event args and must re-read Measure or sMeasure
                        // themselves.
                        OnPropertyChanged(this, null);
                    }
                }
            }
        }

        public MeasurePopupData(string measureUnit)
        {
            m_measureUnit = measureUnit;

            m_measure = 0;
        }

        public event EventHandler OnPropertyChanged;
    }

    public class DegreePopupData : MeasurePopupData
    {
        public DegreePopupData() : base ("°")
        {
        }
    }
}
