/*
 * Converts between three unit pairs in both directions, all as doubles: Fahrenheit and Celsius,
 * miles and kilometers, inches and millimeters.
 */
namespace Torrovio.Controls.Services;

public interface IConversionService
{
    double FahrenheitToCelsius(double fahrenheit);

    double CelsiusToFahrenheit(double celsius);

    double MileToKilometer(double mile);

    double KilometerToMile(double kilometer);

    double InchToMillimeter(double inch);

    double MillimeterToInch(double millimeter);
}
