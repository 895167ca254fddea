/*
 * Update frequency choices, ordered from never to always with values 0 to 3.
 */
namespace PetReader_SW
{
    public enum Update_freq
    {
        Update_Never = 0,
        Update_Weekly = 1,
        Update_Monthly = 2,
        Update_Always = 3
    }

}
