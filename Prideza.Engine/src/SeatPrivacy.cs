/*
 * Defines four seat privacy values; AI is zero, so an unset SeatPrivacy reads as AI.
 */
namespace Prideza.Engine
{
    public enum SeatPrivacy
    {
        AI, Private, Public, Filled
    }
}
