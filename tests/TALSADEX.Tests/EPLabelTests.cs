/*
 * Checks that the component model reports EPLabel's ForeColor and BackColor as localizable, so a
 * designer stores them per culture.
 */
using System.ComponentModel;
using TALSADEX;
using Xunit;

namespace TALSADEX.Tests
{
    public class EPLabelTests
    {
        [Fact]
        public void DesignerSeesColoursAsLocalizable()
        {
            PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(typeof(EPLabel));
            Assert.True(properties["ForeColor"].IsLocalizable);
            Assert.True(properties["BackColor"].IsLocalizable);
        }
    }
}
