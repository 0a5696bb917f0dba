// Stand-in for SkiaSharp.Views.Forms: conversion of Xamarin.Forms colours to SkiaSharp colours.
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    /// <summary>
    /// Colour conversions between Xamarin.Forms and SkiaSharp.
    /// </summary>
    public static class Extensions
    {
        public static SKColor ToSKColor(this Color color)
        {
            return new SKColor((byte)(color.R * 255), (byte)(color.G * 255), (byte)(color.B * 255), (byte)(color.A * 255));
        }
    }
}
