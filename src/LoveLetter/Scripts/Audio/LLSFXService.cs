/*
 * Binds the shared SFX service to this game's event and raw sound enums.
 */
using Shared.Scripts.Audio;

namespace LoveLetter.Scripts.Audio
{
    public class LLSFXService : SFXService<LLSFXRepo.EventSoundEffect, LLSFXRepo.RawSoundEffect>
    {
    }
}
