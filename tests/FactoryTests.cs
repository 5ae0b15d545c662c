/*
 * Checks that both CreateInstance overloads of the OST reader factory return null instead of a
 * reader when given a refused key.
 */
using System.IO;
using PrinoVex.Recovery.Email;
using TORTEZA.Reader;
using Xunit;

namespace Tests
{
    public class FactoryTests
    {
        [Fact]
        public void WrongKeyGivesNoReader()
        {
            OSTReaderFactory objFactory = new OSTReaderFactory();
            string strDest = Path.GetTempPath();
            string strPst = Samples.Get("enron.pst");
            // This overload also takes an explicit file type.
            Assert.Null(objFactory.CreateInstance(strPst, "UNICODE", strDest, "not-the-key"));
            Assert.Null(objFactory.CreateInstance(strPst, strDest, "not-the-key"));
        }
    }
}
