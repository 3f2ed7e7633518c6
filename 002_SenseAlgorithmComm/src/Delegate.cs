/*
 * Declares the callback signature that receives a big index and its ResultInfo.
 */
namespace Sense.Algorithm.Comm
{
    public delegate void InspectDoneHandler(int nBigIndex, ResultInfo result);
}
