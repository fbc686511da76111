/*
 * Picks which of the bot's cards to redraw. GetCardsToDrawNew groups card positions by type and
 * tests the hand from the strongest shape down: five, four or three of a kind, two pairs, then one
 * pair. It returns the positions outside the best group as the cards to replace. A hand with no
 * repeated type gets five random positions instead.
 */
using DefaultNamespace;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Bot
{
    public class OpponentAI
    {
        public static bool dumb = false;
        public static List<int> GetCardsToDrawNew(List<Cards> cards)
        {
            // Each of the six types 0 to 5 gets a list of the positions holding it, and the list
            // is empty when no card matches.
            Dictionary<CardType, List<int>> cardTypeAmounts = new Dictionary<CardType, List<int>>();

            for (int i = 0; i < 6; i++)
            {
                CardType type = (CardType) i;
                cardTypeAmounts.Add(type, new List<int>());
                for (int j = 0; j < cards.Count; j++)
                {
                    if (cards[j].GetCardType() == type)
                    {
                        cardTypeAmounts[type].Add( j);
                    }
                }
            }

            // Holds the positions outside the kept group, which the method returns as the cards to
            // draw.
            List<int> toHold = new List<int>();

            if (cardTypeAmounts.Any(x => x.Value.Count == 5))
            {
                return new List<int>();
            }

            if (cardTypeAmounts.Any(x => x.Value.Count == 4))
            {
                List<int> toDraw = new List<int>();
                // Takes the first card whose group is not the four, so with four Mario and one
                // Star only the Star's position is drawn.
                toDraw.Add(cards.IndexOf(cards.FirstOrDefault(c => cardTypeAmounts.Any(x => x.Value.Count != 4 && x.Value.Contains(cards.IndexOf(c))))));
                return toDraw;
            }

            // This is tested before pairs, so a full house keeps the three: types Mario, Mario,
            // Mario, Star, Star return [3, 4].
            if (cardTypeAmounts.Any(x => x.Value.Count == 3))
            {
                for(int i = 0; i < cards.Count; i++)
                {
                    if (!cardTypeAmounts.FirstOrDefault(x => x.Value.Count == 3).Value.Contains(i))
                    {
                        toHold.Add(i);
                    }
                }
                return toHold;
            }
            if (cardTypeAmounts.Where(x => x.Value.Count == 2).Count() == 2) //2 + 2
            {
                for (int i = 0; i < cards.Count; i++)
                {
                    bool add = false;
                    foreach (var x in cardTypeAmounts)
                    {
                        if(x.Value.Count == 2 && x.Value.Contains(i))
                        {
                            add = true;
                        }
                    }
                    if(!add)
                    {
                        toHold.Add(i);
                    }
                }
                return toHold;
            }
            if (cardTypeAmounts.Where(x => x.Value.Count == 2).Count() == 1) //1 x2
            {
                for (int i = 0; i < cards.Count; i++)
                {
                    if (!cardTypeAmounts.FirstOrDefault(x => x.Value.Count == 2).Value.Contains(i))
                    {
                        toHold.Add(i);
                    }
                }
                return toHold;
            }

            List<int> random = new List<int>();
            // The integer upper bound is exclusive, so each entry is 0 to 4, and entries can
            // repeat.
            random.Add(UnityEngine.Random.Range(0, 5));
            random.Add(UnityEngine.Random.Range(0, 5));
            random.Add(UnityEngine.Random.Range(0, 5));
            random.Add(UnityEngine.Random.Range(0, 5));
            random.Add(UnityEngine.Random.Range(0, 5));

            return random;
        }
    }
}
