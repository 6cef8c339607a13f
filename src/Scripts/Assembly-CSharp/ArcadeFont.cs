/*
 * Maps characters to 11-line on/off patterns for a line-segment style display. Each Digit stores
 * one character with its pattern, and GetDigit returns the pattern for a character by scanning the
 * serialized digits array in order.
 */
using UnityEngine;
using System;

public class ArcadeFont : Singleton<ArcadeFont>
{
    [Serializable]
    public class Digit
    {
        public char character;
        public bool[] enabledLines;
        public Digit(char newCharacter, 
                     bool zero, 
                     bool one, 
                     bool two, 
                     bool three, 
                     bool four,
                     bool five,
                     bool six,
                     bool seven,
                     bool eight,
                     bool nine,
                     bool ten)
        {
            character = newCharacter;

            // Indices 0 to 10 take the constructor arguments zero to ten in order, so
            // enabledLines[3] holds the value passed as three.
            enabledLines = new bool[11];
            enabledLines[0] = zero;
            enabledLines[1] = one;
            enabledLines[2] = two;
            enabledLines[3] = three;
            enabledLines[4] = four;
            enabledLines[5] = five;
            enabledLines[6] = six;
            enabledLines[7] = seven;
            enabledLines[8] = eight;
            enabledLines[9] = nine;
            enabledLines[10] = ten;
        }
    }

    public Digit[] digits;

    public bool[] GetDigit(char character)
    {

        // Linear scan where the first match wins, so a later entry with the same character is
        // never returned.
        for (int i = 0; i < digits.Length; i++)
        {
            if (digits[i].character == character)
            {
                return digits[i].enabledLines;
            }
        }
        // An unknown character falls back to the pattern of digits[0]; an empty array throws
        // IndexOutOfRangeException here.
        return digits[0].enabledLines;
    }

}
