/*
 * The start job: FormStart comes up with the settings from settings.txt, lists the stations in the
 * build, and Start opens the chosen one with the operator's entries in place.
 */

public class StartTests
{
    [Fact]
    public void StartOpensTheChosenStation()
    {
        using (var start = new FormStart())
        {
            Assert.Equal("Kazeta01", FormStart.kazetaNAME);
            Assert.Equal("1", new FindSettings().FindValueOf("Kazeta"));
            var list = (ListBox)start.Controls["LbStations"];
            Assert.Equal(71, list.Items.Count);
            Assert.DoesNotContain("FormSettings", list.Items.Cast<string>());
            start.Controls["TbModuleID"].Text = "8249";
            list.SelectedItem = "FormR15_EM";
            string opened = null;
            using (Operator(() =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f != start).ToArray())
                {
                    opened = opened ?? (f is FormR15_EM ? f.Name : null);
                    f.Close();
                }
            }, 300))
            {
                start.Show();
                ((Button)start.Controls["BtStart"]).PerformClick();
            }
            Assert.Equal("FormR15_EM", opened);
            Assert.Equal("8249", FormStart.moduleID);
        }
    }
}
