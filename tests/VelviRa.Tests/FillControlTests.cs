/*
 * Tests FillControl's three binders with one query on the course list, whose fifteen rows come
 * ordered by CID. The grid check runs in Domain.Run and comes back as one string.
 */
using System;
using System.Web.UI.WebControls;
using NUnit.Framework;

namespace VelviRa.Tests
{
    /// <summary>FillControl filling controls from a query on the course list, through the database stand-in.</summary>
    [TestFixture]
    public class FillControlTests
    {
        const string Courses = "SELECT CID, CNAME FROM STUDENT_EXAM_COURSE ORDER BY CID";

        [Test]
        public void FillDropdownList_PutsSelectFirst()
        {
            var ddl = new DropDownList();
            new FillControl().FillDropdownList(ddl, Courses, "CNAME", "CID");
            Assert.AreEqual("Select", ddl.Items[0].Text);
            // There are fifteen courses plus the "Select" item at index 0.
            Assert.AreEqual(16, ddl.Items.Count);
            Assert.AreEqual("MBBS", ddl.Items.FindByValue("C01").Text);
        }

        [Test]
        public void FillList_FillsAListBox()
        {
            var list = new ListBox();
            new FillControl().FillList(list, Courses, "CNAME", "CID");
            // The ListBox gets the same fifteen rows with no "Select" item, so index 1 is already
            // the second course.
            Assert.AreEqual(15, list.Items.Count);
            Assert.AreEqual("C01", list.Items[0].Value);
            Assert.AreEqual("MD/MS", list.Items[1].Text);
        }

        [Test]
        public void FillGridView_BindsTheRows()
        {
            Assert.AreEqual("15 C08 MPT", Domain.Run(FillGrid));
        }

        static void FillGrid()
        {
            var grid = new GridView();
            new FillControl().FillGridView(grid, Courses);
            // Row 7 is the eighth course, C08. Its CID and CNAME fill the first two cells.
            AppDomain.CurrentDomain.SetData("result", grid.Rows.Count + " " + grid.Rows[7].Cells[0].Text + " " + grid.Rows[7].Cells[1].Text);
        }
    }
}
