/*
 * Holds settings and lookup tables as statics that every caller shares. CustomSettingsPresenter
 * exposes one replaceable CustomSettings that starts with integer wall defaults. Drawing supplies
 * two fixed heights, and Furniture groups furniture types into sets and maps integer indices to
 * types.
 */
using System.Collections.Generic;
using Yolo.Furnishing;

namespace Yolo.Settings
{
    public class CustomSettings
    {
        public int SelectedWallHeight { get; set; } = 2600;
        public int SelectedWallWidthExterior { get; set; } = 300;
        public int SelectedWallWidthInterior { get; set; } = 100;
        public string FilePathCustomLibrary { get; set; } = null;

        public double HalfWallWidthInterior()
        {
            // Dividing by 2.0 keeps the fraction of an odd width: the default 100 gives 50.0, and
            // a width of 101 gives 50.5 rather than 50.
            return SelectedWallWidthInterior / 2.0;
        }
    }

    public static class CustomSettingsPresenter
    {
        /// <summary>
        /// The setter is public, so assigning a new instance changes what every later reader sees,
        /// while earlier readers keep the object they already hold.
        /// </summary>
        public static CustomSettings CustomSettings { get; set; } = new CustomSettings();
    }

    public static class Drawing
    {
        public const long closetHeight = 2000;
        public const long kitchenHeight = 900;
    }

    public static class Furniture
    {
        public static HashSet<FurnitureType> doors = new HashSet<FurnitureType> { FurnitureType.Door };

        public static HashSet<FurnitureType> lineBasedFurnitureTypes = new HashSet<FurnitureType>
        {
            FurnitureType.BoundaryFurnitureLine,
            FurnitureType.KitchenLine,
            FurnitureType.LaundryLine,
            FurnitureType.HangingRail,
            FurnitureType.KitchenCorner,
            FurnitureType.ClosetCorner
        };

        /// <summary>
        /// The keys are multiples of ten and the sequence has gaps, since nothing lies between 80
        /// and 150 or between 150 and 190. Reading a missing key through the indexer throws
        /// KeyNotFoundException.
        /// </summary>
        public static Dictionary<int, FurnitureType> furnitureByIndex = new Dictionary<int, FurnitureType>
        {
            { 10, FurnitureType.Root },
            { 20, FurnitureType.Door },
            { 30, FurnitureType.BedSingle },
            { 40, FurnitureType.BedDouble },
            { 50, FurnitureType.BedLinen },
            { 60, FurnitureType.Toilet },
            { 70, FurnitureType.ShowerCabin },
            { 80, FurnitureType.Bathtub },
            { 150, FurnitureType.KitchenCorner },
            { 190, FurnitureType.ClosetCorner }
        };
    }
}
