/*
 * Declares the two sound vocabularies that key the shared SFX repository. EventSoundEffect names
 * the gameplay and menu moments that code asks to play, and RawSoundEffect names the individual
 * recorded clips. The base SFXRepo receives both enums as type arguments, and any mapping from
 * events to clips happens there rather than here. GetCharSound converts a card type into the
 * matching character voice event.
 */
using System;
using Game.Data;
using Shared.Scripts.Audio;

namespace LoveLetter.Scripts.Audio
{
    public class LLSFXRepo : SFXRepo<LLSFXRepo.EventSoundEffect, LLSFXRepo.RawSoundEffect>
    {
        /// <summary>
        /// Values are implicit positions, so inserting or reordering members shifts the integers
        /// Unity stores for serialized enum fields; new members are safest appended at the end.
        /// </summary>
        public enum EventSoundEffect
        {
            AddPlayer,
            CardDeal,
            CardFlip,
            CardShuffle,
            Char_Baron,
            Char_Countes,
            Char_Guard,
            Char_Handmaid,
            Char_King,
            Char_Priest,
            Char_Prince,
            Char_Princess,
            ClockTick,
            GainHeart,
            GetAccolade,
            MedalTally,
            MenuClose,
            MenuOpen,
            MenuSelect,
            PaperEnvelopeOpen,
            PlayerKnockedOut,
            RoundComplete,
            ScrollOpen,
            RemovePlayer,
            MenuClick,
            CoinSlide,
            MoveInfoWin,
            MoveInfoLose,
            MoveInfoFail,
            CardPlaced,
            KingEffect,
            PrinceEffect,
            HandmaidEffect,
            MoveInfoItemBlip,
            CloseAccolade,
            TimerPrompt,
            ResultEntryShown,
            CountessEffect,
            MoveInfoEntryShown1,
            MoveInfoEntryShown2,
            MoveInfoEntryShown3
        }
        /// <summary>
        /// The same positional rule applies here. Several names match EventSoundEffect members, but
        /// the two enums number differently, so values must never be cast between them: CardFlip is
        /// 2 there and 23 here.
        /// </summary>
        public enum RawSoundEffect
        {
            AddPlayerClick,
            CardDeal,
            CardShuffle,
            Char_Baron,
            Char_Countes,
            Char_Guard,
            Char_Handmaid,
            Char_King,
            Char_Priest,
            Char_Prince,
            Char_Princess,
            ClockTick,
            GainHeart,
            GetMedal,
            MedalTally,
            PaperEnvelopeOpen,
            PaperRoll,
            PaperScratch,
            PaperTurn,
            PaperTurnDecline,
            RoundComplete,
            SealBreak,
            RemovePlayer,
            CardFlip,
            CoinSlide,
            BannerFlap,
            MoveInfoSealWin,
            MoveInfoSealLose,
            CrowdCheer,
            CrowdBoo,
            PrincessBad,
            PrincessGood,
            CardPlaced,
            SwapEffect,
            ShieldEffect,
            MoveInfoBlip,
            CoughPrompt,
            ResultsBlip,
            CountessPFX,
            DiscardEffect,  
            DustEffect,
            MoveInfoEntryShown1,
            MoveInfoEntryShown2,
            MoveInfoEntryShown3
        }

        public static EventSoundEffect GetCharSound(CardData.eType type)
        {
            // Each of the eight handled card types has its own voice event; any other value, such
            // as an undefined cast integer, throws ArgumentOutOfRangeException.
            switch (type)
            {
                case CardData.eType.Guard:
                    return EventSoundEffect.Char_Guard;
                case CardData.eType.Priest:
                    return EventSoundEffect.Char_Priest;
                case CardData.eType.Baron:
                    return EventSoundEffect.Char_Baron;
                case CardData.eType.Handmaid:
                    return EventSoundEffect.Char_Handmaid;
                case CardData.eType.Prince:
                    return EventSoundEffect.Char_Prince;
                case CardData.eType.King:
                    return EventSoundEffect.Char_King;
                case CardData.eType.Countess:
                    return EventSoundEffect.Char_Countes;
                case CardData.eType.Princess:
                    return EventSoundEffect.Char_Princess;
                default:
                    throw new ArgumentOutOfRangeException("type", "Invalid card type");
            }
        }

    }


}
