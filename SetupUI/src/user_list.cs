namespace SetupUI
{
    /// <summary>
    /// One row of AccountPage's user list.
    /// </summary>
    public class user_list
    {
        public bool select { get; set; }
        public string account_name { get; set; }
        public string user_level { get; set; }
        public bool user_enable { get; set; }
        public string channels { get; set; }
    }
}
