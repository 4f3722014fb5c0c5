using System;
using System.Collections.Generic;
using System.Linq;
using ALDATO.EcoSystem;
using ALDATO.Data;
using ToolBox;

namespace ALDATO.Proceeding
{
  public class ProcBase
  {
    protected IProcessWorker processWorker;

    public ProcBase(IProcessWorker processWorker)
    {
      this.processWorker = processWorker;
    }

    /// <summary>
    /// Build the Results and copy the additional (not matching) cover proposals from the found TagProposal results
    /// </summary>
    /// <param name="job"></param>
    /// <param name="mediaItem"></param>
    protected void BuildResults(IJob job, IMediaItem mediaItem)
    {
      int iCount = 0;

      // all coverart results are taken anyway
      IEnumerable<IPictureProposal> pics = mediaItem.GetDataIntfs<IPictureProposal>();

      // Tag proposals not attached to a picture stay in this list and become picture-less results
      // below.
      List<ITagProposal> al = new List<ITagProposal>(mediaItem.GetDataIntfs<ITagProposal>());

      foreach (IPictureProposal tsi in pics)
      {
        IResult ri = new Result();

        ri.AddDataIntf(tsi);

        // Passing true for a picture's tag proposal is expected to give a non-null value, which
        // the next lines use without a check.
        ITagProposal ti = tsi.GetDataIntf<ITagProposal>(true);

        ri.AddDataIntf(ti);

        ScoreResult sr = ScoreResult.FromScoreRelease(ti.GetDataIntf<IScoreRelease>(false));

        // patch image data infos
        if (tsi.PictureData != null)
        {
          sr.ImageSize = tsi.PictureData.Length;
          sr.ImageSource = tsi.Source;

          Int32 iWidth;
          Int32 iHeight;
          Int32 iColorDepth;
          Int32 iColorChannels;
          if (tsi.PictureData.GetJpegHeaderInfo(out iWidth, out iHeight, out iColorDepth, out iColorChannels))
          {
            // Size is the mean of the two sides, e.g. 600x400 gives 500 and a ratio of 1.5; height
            // 0 would make the ratio infinite.
            sr.ImageHW = (iWidth + iHeight) / 2;
            sr.ImageRatio = ((double)iWidth) / iHeight;
          }
        }

        ri.AddDataIntf(sr);

        ++iCount;

        // Drops the picture's own proposal so it is not ranked again as a picture-less result.
        al.Remove(ti);

        mediaItem.AddDataIntf(ri);
        mediaItem.AddDataIntf(sr);
      }

      foreach (ITagProposal tj in al)
      {
        // but not more than TakeCovers spec'ed in job
        if (iCount >= job.Options.TakeCovers)
          break;

        IResult ri = new Result();

        ri.AddDataIntf(tj);
        ScoreResult sr = ScoreResult.FromScoreRelease(
            tj.GetDataIntf<IScoreRelease>(false));
        sr.ImageSize = null;
        sr.ImageSource = null;
        ri.AddDataIntf(sr);

        mediaItem.AddDataIntf(ri);
        mediaItem.AddDataIntf(sr);

        ++iCount;
      }
    }
  }
}
