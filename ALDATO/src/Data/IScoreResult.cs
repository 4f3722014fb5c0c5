/*
 * Result score that adds nullable picture measures to release scoring: size, source, dimension,
 * aspect ratio and its deviation.
 */
using System;

namespace ALDATO.Data
{
    public interface IScoreResult : IScoreRelease, IScore, IDataIntfBase
    {
        //Picture Informationen
        Nullable<Int64> ImageSize { get; }
        Nullable<InfoSource> ImageSource { get; }
        Nullable<int> ImageHW { get; } // kleinere Dim
        Nullable<Double> ImageRatio { get; }
        Nullable<Double> ImageRatioDev { get; }
    }
}
