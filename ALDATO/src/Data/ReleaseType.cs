/*
 * Kind of release, used as the nullable Type in tag proposals and release scores; Album is 0, the
 * default.
 */
using System;

namespace ALDATO.Data
{
    public enum ReleaseType
    {
          Album
        , Single
        , EP
        , Compilation
        , Soundtrack
        , Spokenword
        , Interview
        , Audiobook
        , Live
        , Remix
        , Other 
        , Broadcast
        , Demo
        , UserMix
    }
}
