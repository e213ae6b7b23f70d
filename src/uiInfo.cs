namespace uiall
{
    // A struct: ModifyCmd changes a copy and stores it back at its index.
    public struct uiInfo
    {
        public string apName;
        public string path;
        public string uiCmd;
        public string uninstall;
        public bool bIssExist;
    }
}
