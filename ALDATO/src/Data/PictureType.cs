namespace ALDATO.Data
{
    /// <summary>
    /// Picture kinds with the same byte values as the ID3v2 APIC picture type; do not renumber.
    /// </summary>
    public enum PictureType : byte
    {
       /// <summary>[$00] Other</summary>
       Other = 0x00, 
       /// <summary>[$01] 32x32 pixels 'file icon' (PNG only)</summary>
       FileIcon = 0x01,    //[$01] 32x32 pixels 'file icon' (PNG only)
       /// <summary>[$02] Other file icon</summary>
       OtherFileIcon = 0x02,    //[$02] Other file icon
       /// <summary>[$03] Cover (front)</summary>
       CoverFront = 0x03,    //[$03] Cover (front)
       /// <summary>[$04] Cover (back)</summary>
       CoverBack = 0x04,    //[$04] Cover (back)
       /// <summary>[$05] Leaflet page</summary>
       Leaflet = 0x05,    //[$05] Leaflet page
       /// <summary>[$06] Media (e.g. lable side of CD)</summary>
       Media = 0x06,    //[$06] Media (e.g. lable side of CD)
       /// <summary>[$07] Lead artist/lead performer/soloist</summary>
       LeadArtist = 0x07,    //[$07] Lead artist/lead performer/soloist
       /// <summary>[$08] Artist/performer</summary>
       Artist = 0x08,    //[$08] Artist/performer
       /// <summary>[$09] Conductor</summary>
       Conductor = 0x09,    //[$09] Conductor
       /// <summary>[$0A] Band/Orchestra</summary>
       Band = 0x0A,    //[$0A] Band/Orchestra
       /// <summary>[$0B] Composer</summary>
       Composer = 0x0B,    //[$0B] Composer
       /// <summary>[$0C] Lyricist/text writer</summary>
       Lyricist = 0x0C,    //[$0C] Lyricist/text writer
       /// <summary>[$0D] Recording Location</summary>
       RecordingLocation = 0x0D,    //[$0D] Recording Location
       /// <summary>[$0E] During recording</summary>
       DuringRecording = 0x0E,    //[$0E] During recording
       /// <summary>[$0F] During performance</summary>
       DuringPerformance = 0x0F,    //[$0F] During performance
       /// <summary>[$10] Movie/video screen capture</summary>
       VideoScreenCapture = 0x10,    //[$10] Movie/video screen capture
       /// <summary>[$11] A bright coloured fish</summary>
       BrightColouredFish = 0x11,    //[$11] A bright coloured fish
       /// <summary>[$12] Illustration</summary>
       Illustration = 0x12,    //[$12] Illustration
       /// <summary>[$13] Band/artist logotype</summary>
       BandLogo = 0x13,    //[$13] Band/artist logotype
       /// <summary>[$14] Publisher/Studio logotype</summary>
       PublisherLogo = 0x14     //[$14] Publisher/Studio logotype
    }
}
