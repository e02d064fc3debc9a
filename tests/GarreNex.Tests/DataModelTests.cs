/*
 * Checks the validation rules that the registration and checkout view models expose through their
 * string indexers. An empty string means the named property is valid, and any other text is the
 * message to show. Also turns off xUnit test parallelization for the whole assembly.
 */
using GarreNex.Data;
using GarreNex.Data.Model;
using Xunit;

// The WinForms and client tests share a display and timers: run one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GarreNex.Tests
{
    public class DataModelTests
    {
        [Fact]
        public void RequiredFieldIsAnErrorOnlyWhenFlaggedAndNeverWhenNull()
        {
            // A name of only spaces counts as blank, but only a field flagged as required reports
            // it. A null Email stays valid even once it is flagged.
            var form = new RegisViewModel { FirstName = " ", LastName = " " };
            form.IsRequiredFirstName = true;
            Assert.Equal("First Name is required", form["FirstName"]);
            Assert.Equal("", form["LastName"]);
            Assert.Equal("", form["Email"]);
            form.IsRequiredEmail = true;
            Assert.Equal("", form["Email"]);
        }

        [Fact]
        public void LengthLimitsCountTheUntrimmedText()
        {
            // 98 letters plus two spaces make 100 characters, which passes. Adding a space makes
            // 101, which fails, so the limit counts untrimmed text. Company, at 199 plus 2
            // characters (201), fails.
            var form = new RegisViewModel { LastName = " " + new string('a', 98) + " ", CompanyName = " " + new string('c', 199) + " " };
            Assert.Equal("", form["LastName"]);
            Assert.Equal("Company must be less than 200 characters", form["CompanyName"]);
            form.LastName += " ";
            Assert.Equal("Last Name must be less than 100 characters", form["LastName"]);
        }

        [Fact]
        public void EmailMustHaveOneAtAndADottedDomain()
        {
            var form = new RegisViewModel { Email = "visitor@example.com" };
            Assert.Equal("", form["Email"]);
            // Each bad address breaks one rule: it has no at sign, no dot after the at sign, two
            // at signs, or a space.
            foreach (var bad in new[] { "visitor", "visitor@example", "a@b@example.com", "a b@example.com" })
            {
                form.Email = bad;
                Assert.Equal("Invalid Email", form["Email"]);
            }
            // Empty text is not checked as an address at all, while the helper itself rejects
            // null.
            form.Email = "";
            Assert.Equal("", form["Email"]);
            Assert.False(Helper.isValidEmailFormat(null));
        }

        [Fact]
        public void CheckoutStaysInErrorUntilAGuestIsSelected()
        {
            // A fresh model reports no error. Once text is entered, the field stays in error,
            // including in FoundButNotSelected, until IsValidCheckoutVisitor is Selected.
            var search = new CheckoutViewModel();
            Assert.Equal("", search["EnterText"]);
            search.EnterText = "  ";
            Assert.Equal("First Name or Email is required", search["EnterText"]);
            search.EnterText = new string('x', 201);
            Assert.Equal("Query must be less than 200 characters", search["EnterText"]);
            search.EnterText = "Ann";
            Assert.Equal("Please select from below guest list.", search["EnterText"]);
            search.IsValidCheckoutVisitor = CheckoutViewModel.ResultQuery.FoundButNotSelected;
            Assert.Equal("Please select from below guest list.", search["EnterText"]);
            search.IsValidCheckoutVisitor = CheckoutViewModel.ResultQuery.Selected;
            Assert.Equal("", search["EnterText"]);
        }
    }
}
