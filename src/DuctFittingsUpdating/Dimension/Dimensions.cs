/*
 * Models a duct cross-section as a circle (diameter) or a rectangle (height and width). The
 * factories build one from a Renga object's port connection parameters, found by name substring or
 * by index, or from a duct style's parameter container. Each factory reads the profile and picks
 * the subclass. Size comparison goes through EqualSizes, which matches only instances of the same
 * type whose doubles are exactly equal.
 */
using System;
using System.Linq;
using Renga;

namespace TalbeTra.Modules.DuctFittingsUpdating.Dimension
{
    public abstract class IDimension
    {
        /// <summary>
        /// Set by each subclass constructor. GetShapeStr maps rectangular to "rectangle" and every
        /// other value to "circle".
        /// </summary>
        public Renga.DuctProfile Shape;
        public abstract bool EqualSizes(object obj);

        public string GetShapeStr()
        {
            return Shape == DuctProfile.DuctProfile_Rectangular ? "rectangle" : "circle";
        }

        /// <summary>
        /// Scans ports in index order and returns the first one whose name contains nameSubstr. If
        /// no port matches, it throws. For example, ports "In" and "Out" searched with "Out" yield
        /// the dimension of index 1.
        /// </summary>
        public static IDimension Create(IObjectWithPorts objectWithPorts, string nameSubstr)
        {
            for (int i = 0; i < objectWithPorts.Count; i++)
            {
                if (objectWithPorts.GetByIndex(i).Name.Contains(nameSubstr))
                {
                    IPortDuctParams connectParams = objectWithPorts.GetByIndex(i).PortConnectionParams as IPortDuctParams;

                    // Any profile other than circle is read as rectangular, using nominal height
                    // and width.
                    if (connectParams.DuctProfile == DuctProfile.DuctProfile_Circle)
                        return new CircleDimension(connectParams.NominalDiameter);
                    else
                        return new RectDimension(connectParams.NominalHeight, connectParams.NominalWidth);
                }
            }
            throw new Exception($"Строка {nameSubstr} не найдена в имени порта");
        }

        public static IDimension Create(IObjectWithPorts objectWithPorts, int idx)
        {
            // Valid indexes are 0 to Count - 1. Anything outside that range throws before a port
            // is read.
            if (idx < 0 || idx >= objectWithPorts.Count) throw new Exception($"Передан неверный индекс: {idx}");

            IPortDuctParams connectParams = objectWithPorts.GetByIndex(idx).PortConnectionParams as IPortDuctParams;

            if (connectParams.DuctProfile == DuctProfile.DuctProfile_Circle)
                return new CircleDimension(connectParams.NominalDiameter);
            else
                return new RectDimension(connectParams.NominalHeight, connectParams.NominalWidth);
        }

        public static IDimension Create(IParameterContainer ductStyleParams)
        {
            IParameter param_diameter = ductStyleParams.Get(Parameters.NominalDuctDiameter);

            // Whether a nominal diameter value is present decides the shape. Without one, the
            // style is read as rectangular from height and width.
            if (param_diameter.HasValue)
            {
                return new CircleDimension(param_diameter.GetDoubleValue());
            }
            else
            {
                IParameter param_height = ductStyleParams.Get(Parameters.DuctHeight);
                IParameter param_width = ductStyleParams.Get(Parameters.DuctWidth);
                return new RectDimension(param_height.GetDoubleValue(), param_width.GetDoubleValue());
            }
        }
    }

    class CircleDimension : IDimension
    {
        public readonly double Diameter;
        public CircleDimension(double diameter)
        {
            Shape = DuctProfile.DuctProfile_Circle;
            Diameter = diameter;
        }

        public override bool EqualSizes(object obj)
        {
            // Uses exact double comparison, so diameters 200 and 200.0000001 count as different
            // sizes.
            return obj is CircleDimension other && this.Diameter == other.Diameter;
        }

        public override string ToString()
        {
            return $"D{Diameter}";
        }
    }

    class RectDimension : IDimension
    {
        public double Height, Width;

        public double Square => Height * Width;
        /// <summary>
        /// Example: height 200 and width 400 give a Square of 80000 and 2 * 80000 / 600 ≈ 266.67.
        /// </summary>
        public double HydraulicDiameter => 2 * Square / (Height + Width);
        public RectDimension(double height, double width)
        {
            Shape = DuctProfile.DuctProfile_Rectangular;
            Height = height;
            Width = width;
        }

        public override bool EqualSizes(object obj)
        {
            RectDimension other = obj as RectDimension;
            return other != null
                && this.Height == other.Height
                && this.Width == other.Width;
        }

        public override string ToString()
        {
            // Width comes first. Width 400 with height 200 prints "400x200", while a circle of 250
            // prints "D250".
            return $"{Width}x{Height}";
        }
    }
}
