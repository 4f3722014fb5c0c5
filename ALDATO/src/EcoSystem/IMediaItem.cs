using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using ALDATO.Data;

namespace ALDATO.EcoSystem
{
    /// <summary>
    /// A media item with original and current tags and pictures, results, errors and private frames
    /// in the file.
    /// </summary>
    public interface IMediaItem : IDataIntfBase
    {
        void ReadMediaInfos();
        //Tag Information
        IMediaFile MediaFile { get; }
        /// <summary>
        /// The original values are kept apart from the current ones, so RestoreOriginalData can
        /// undo changes.
        /// </summary>
        ITagProposal _TagOriginal { get; }
        ITagWriteable _TagCurrent { get; }

        //Picture Informationen
        IPictureProposal _PictureOriginal { get; }
        IPictureWriteable _PictureCurrent { get; }
        
        //Prozess Informationen
        ProcessState State { get; set; }
        void StateDone();

        //Ergebniss Liste
        IEnumerable<IResult> Results { get; }
        Boolean HasResults { get;  }

        //Fehlerliste
        IEnumerable<IError> Errors { get; }

        //diverses
        string DebugDisplayName { get; }
        void StoreDebugInfo(string filePrefix, string ext, string text, string filename = null);
        void StoreDebugBin(string filePrefix, string ext, Stream stream, string filename = null);
        /// <summary>
        /// Original data is kept unless deleteOriginal is true.
        /// </summary>
        void DeleteDataIntfs(bool deleteOriginal = false);
        void DeletePicture();
        void DeleteAllTagInformation();
        /// <summary>
        /// UseProposals applies the proposals to the item; SaveProposals stores them.
        /// </summary>
        void UseProposals(IEnumerable<IDataIntfBase> proposals);
        void SaveProposals(IEnumerable<IDataIntfBase> proposals);

        /// <summary>
        /// Stellt fest ob Originale Musik-Ursprungs-Informationen im mediaItem vorliegen. wenn nicht sollte vor Bearbeitung
        /// StoreOriginalData() aufgerufen werden
        /// </summary>
        Boolean HasOriginalData { get; }

        /// <summary>
        /// Saves private frame information in Media File. It should be possible to store multiple frames with different identifiers.
        /// </summary>
        /// <param name="ident">Identifier</param>
        /// <param name="data">frame data</param>
        /// <returns>true if frame was saved or false if it was not possible to store</returns>
        Boolean SavePrivateData(string ident, Byte[] data, object tagLibFile = null);

        /// <summary>
        /// Saves private frame information in Media File. It should be possible to store multiple frames with different identifiers.
        /// </summary>
        /// <param name="frameDatas">Enumerable of frame ident/data pairs</param>
        /// <returns>true if frame was saved or false if it was not possible to store</returns>
        Boolean SavePrivateDatas(IEnumerable<KeyValuePair<string,Byte[]>> frameDatas, object tagLibFile = null);

        /// <summary>
        /// Deletes all private frame information in Media File.
        /// </summary>
        /// <returns>true if frames were deleted or false if it was not possible</returns>
        Boolean DeletePrivateDatas(object tagLibFile = null);

        /// <summary>
        /// Loads private frame information from Media File
        /// </summary>
        /// <param name="ident">Identifier</param>
        /// <returns>frame data if found or null</returns>
        Byte[] LoadPrivateData(string ident, object tagLibFile = null);

        /// <summary>
        /// Loads multiple private frame information from Media File
        /// </summary>
        /// <param name="idents">enumerable of Identifier</param>
        /// <returns>dictionary of frame ident and frame data if found or null</returns>
        IDictionary<string, Byte[]> LoadPrivateDatas(IEnumerable<string> idents, object tagLibFile = null);

        /// <summary>
        /// true if frame information can be stored in MediaFile
        /// </summary>
        Boolean CanStorePrivateData { get; }

        /// <summary>
        /// Call before editing when HasOriginalData is false, otherwise the original values cannot
        /// be restored later.
        /// </summary>
        Boolean StoreOriginalData(object tagLibFile = null);
        Boolean RestoreOriginalData();

        /// <summary>
        /// Where the media lives; private frames can only be stored when CanStorePrivateData is
        /// true.
        /// </summary>
        MediaLocationType LocationType { get; }
        String UniqueIdentifier { get; }
    }
}
