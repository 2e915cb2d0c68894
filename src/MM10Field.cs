/*
 * Field names as spelled in the files, matched without regard to case. Several differ from the
 * member names: "Perscode" gives PersonIdCode, "ExternalCardnr" gives ExternalCardNumber, and
 * "CardhouderExtra1" to "CardhouderExtra3" give the CardholderExtra members. Those spellings must
 * therefore stay exactly as they are.
 */
namespace CCIParser
{
    public enum MM10Field
    {
        [Representation("UserGroup")] UserGroup,
        [Representation("CostAccount")] CostAccount,
        [Representation("CardNumber")] CardNumber,
        [Representation("ValidStart")] ValidStart,
        [Representation("ValidEnd")] ValidEnd,
        [Representation("Perscode")] PersonIdCode,
        [Representation("Name")] Name,
        [Representation("SurName")] Surname,
        [Representation("Phone")] Phone,
        [Representation("Pincode")] PinCode,
        [Representation("Balance")] Balance,
        [Representation("Address")] Address,
        [Representation("Country")] Country,
        [Representation("Middle")] Middle,
        [Representation("Gender")] Gender,
        [Representation("CardExtra1")] CardExtra1,
        [Representation("ExternalCardnr")] ExternalCardNumber,
        [Representation("Phone2")] Phone2,
        [Representation("CardhouderExtra1")] CardholderExtra1,
        [Representation("CardhouderExtra2")] CardholderExtra2,
        [Representation("CardhouderExtra3")] CardholderExtra3,
        [Representation("Postcode")] Postcode,
        [Representation("City")] City
    }
}
