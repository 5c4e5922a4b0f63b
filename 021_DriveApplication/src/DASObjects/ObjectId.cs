/*
 * Holds an object identifier string in a public static field that any code can reassign.
 */
namespace DriveApplication.DASObjects
{
    public struct ObjectId
    {
        public static string IdentificationC1 = "82";
    }
}
