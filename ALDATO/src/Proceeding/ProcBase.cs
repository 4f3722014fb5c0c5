/*
 * ProcBase keeps the process worker for subclasses and turns a media item's proposals into
 * results. Each picture proposal becomes a result paired with its tag proposal and a score, and
 * the score carries the picture's size, source and JPEG dimensions. Tag proposals left unmatched
 * then become picture-less results until the job's TakeCovers count is reached. Every result and
 * score is also attached to the media item itself.
 */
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
      // Counts results from both loops. Picture results are never limited, but they count against
      // TakeCovers for the second loop.
      int iCount = 0;

      // all coverart results are taken anyway
      IEnumerable<IPictureProposal> pics = mediaItem.GetDataIntfs<IPictureProposal>();

      List<ITagProposal> tagProposals = new List<ITagProposal>(mediaItem.GetDataIntfs<ITagProposal>());

      foreach (IPictureProposal pictureProposal in pics)
      {
        IResult result = new Result();

        result.AddDataIntf(pictureProposal);

        ITagProposal tagProposal = pictureProposal.GetDataIntf<ITagProposal>(true);

        result.AddDataIntf(tagProposal);

        ScoreResult scoreResult = ScoreResult.FromScoreRelease(tagProposal.GetDataIntf<IScoreRelease>(false));

        // patch image data infos
        if (pictureProposal.PictureData != null)
        {
          scoreResult.ImageSize = pictureProposal.PictureData.Length;
          scoreResult.ImageSource = pictureProposal.Source;

          Int32 iWidth;
          Int32 iHeight;
          Int32 iColorDepth;
          Int32 iColorChannels;
          if (pictureProposal.PictureData.GetJpegHeaderInfo(out iWidth, out iHeight, out iColorDepth, out iColorChannels))
          {
            // ImageHW is the mean of width and height and ImageRatio is width over height; a
            // 600x400 JPEG gives 500 and 1.5.
            scoreResult.ImageHW = (iWidth + iHeight) / 2;
            scoreResult.ImageRatio = ((double)iWidth) / iHeight;
          }
        }

        result.AddDataIntf(scoreResult);

        ++iCount;

        // Removing the paired tag proposal leaves only unmatched ones for the second loop.
        tagProposals.Remove(tagProposal);

        mediaItem.AddDataIntf(result);
        mediaItem.AddDataIntf(scoreResult);
      }

      foreach (ITagProposal tagProposal in tagProposals)
      {
        // but not more than TakeCovers spec'ed in job
        if (iCount >= job.Options.TakeCovers)
          break;

        IResult result = new Result();

        result.AddDataIntf(tagProposal);
        ScoreResult scoreResult = ScoreResult.FromScoreRelease(
            tagProposal.GetDataIntf<IScoreRelease>(false));
        // Null image fields mark this score as having no picture behind it.
        scoreResult.ImageSize = null;
        scoreResult.ImageSource = null;
        result.AddDataIntf(scoreResult);

        mediaItem.AddDataIntf(result);
        mediaItem.AddDataIntf(scoreResult);

        ++iCount;
      }
    }
  }
}
