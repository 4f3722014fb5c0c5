/*
 * Orders results by IsAlbum, with false before true, and then by ascending ScoreValue; for
 * example, a non-album result scoring 0.9 sorts before an album result scoring 0.1.
 */
using System.Collections.Generic;


namespace ALDATO.Data
{
    public class ResultComparer : IComparer<IResult>
    {
        #region Singleton
        static ResultComparer _default;
        public static ResultComparer Default 
        {
            get
            {
                // Created on first access and reused afterwards.
                if (_default == null)
                    _default = new ResultComparer();
                return _default;
            }
        }
        #endregion Singleton

        #region IComparer<IResult> Members

        public int Compare(IResult x, IResult y)
        {
            int iComp = Comparer<bool>.Default.Compare(x.IsAlbum, y.IsAlbum);
            if (iComp == 0)
                iComp = Comparer<double>.Default.Compare(x.ScoreValue, y.ScoreValue);

            return iComp;
        }
        #endregion
    }
}
