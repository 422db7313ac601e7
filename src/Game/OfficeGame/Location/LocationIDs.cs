/*
 * Location identifiers with explicit values 1 and 2; zero is not a named location.
 */
namespace Code.Game.OfficeGame.Location
{
    public enum LocationIDs
    {
        TestMiniOffice = 1, 
        TestOffice = 2,
    }
}
