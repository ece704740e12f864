using System;

namespace Melradex.Core.Common.Extentions {
	public class ConvertExtensions {
		public static object ConvertToExactType(object value,int unitOfMeasure) {
			
				object p_armValue;

				string s_value = value as string;

				double o_devideValue = 100;
				int i;

				// The step starts at 100 and is divided by 100 per unit: unit 0 gives 100, 1 gives
				// 1, 2 gives 0.01. A negative unit leaves it at 100.
				for (i = 0; i < unitOfMeasure;i++ ) {
					o_devideValue /= 100;
				}

				// Null and an empty string both give null.
				if (value == null || s_value != null && String.IsNullOrEmpty((s_value))) {
					return null;
				}
				else {
					string s_type = value.GetType().Name;

					// Decimal and float keep their type; anything else, including integers and
					// numeric strings, is converted and returned as double.
					switch (s_type) {
						case nameof(Decimal):
							decimal armDecimalValue = Convert.ToDecimal(value);
							decimal armValueDecimalMinMeasure = new decimal(o_devideValue);
							// Rounds to the nearest multiple of the step, with midpoints going to
							// even: unit 2 turns 3.14159 into 3.14.
							p_armValue = Math.Round((armDecimalValue) / armValueDecimalMinMeasure) * armValueDecimalMinMeasure;
							break;
						case nameof(System.Single):
							float armFloatValue = Convert.ToSingle(value);
							float armValueFloatMinMeasure = (float)o_devideValue;
							p_armValue = (float)Math.Round((double)((armFloatValue) / armValueFloatMinMeasure)) * armValueFloatMinMeasure;
							break;
						default:
							double armDoubleValue = Convert.ToDouble(value);
							double armValueDoubleMinMeasure = o_devideValue;
							p_armValue = Math.Round((armDoubleValue) / armValueDoubleMinMeasure) * armValueDoubleMinMeasure;
							break;
					}
					
				}

				return p_armValue;
			
		}
	}
}
