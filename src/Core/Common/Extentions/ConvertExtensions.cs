/*
 * Rounds a value to the nearest multiple of a step chosen by unitOfMeasure, keeping decimal and
 * float results in their own type.
 */
using System;

namespace Melradex.Core.Common.Extentions {
	public class ConvertExtensions {
		public static object ConvertToExactType(object value,int unitOfMeasure) {
			
				object roundedValue;

				string text = value as string;

				double step = 100;

				// Each pass divides by 100, so unitOfMeasure 0 gives a step of 100, 1 gives 1 and
				// 2 gives 0.01; zero or negative counts leave 100.
				for (int i = 0; i < unitOfMeasure;i++ ) {
					step /= 100;
				}

				// Null and an empty string both give null.
				if (value == null || text != null && String.IsNullOrEmpty(text)) {
					return null;
				}
				else {
					string typeName = value.GetType().Name;

					switch (typeName) {
						case nameof(Decimal):
							decimal decimalValue = Convert.ToDecimal(value);
							decimal decimalStep = new decimal(step);
							roundedValue = Math.Round(decimalValue / decimalStep) * decimalStep;
							break;
						case nameof(System.Single):
							float floatValue = Convert.ToSingle(value);
							float floatStep = (float)step;
							roundedValue = (float)Math.Round(floatValue / floatStep) * floatStep;
							break;
						// Any other type, numeric strings included, goes through double, so the
						// result comes back as a double.
						default:
							double doubleValue = Convert.ToDouble(value);
							roundedValue = Math.Round(doubleValue / step) * step;
							break;
					}
					
				}

				return roundedValue;
			
		}
	}
}
