namespace SharedResources.Images
{
    public static class IconFont
    {
        /// <summary>
        /// Example of the name order: Account is E908 and Alarmbell after it is E909, but
        /// Arrowdownline, the next name, jumps to E97D. Neighbouring names therefore need not have
        /// neighbouring codes.
        /// </summary>
        public const string Account = "\uE908";

        public const string Alarmbell = "\uE909";

        public const string Arrowdownline = "\uE97D";

        public const string Arrowleft = "\uE90A";

        public const string Arrowright = "\uE90B";

        public const string Arrowsapart = "\uE99D";

        public const string Arrowstogether = "\uE99C";

        public const string Arrowturningleft = "\uE963";

        public const string Arrowturningright = "\uE983";

        public const string Batteryquestionmark = "\uE95F";

        public const string Batterysparkles = "\uE960";

        public const string Batterywarning = "\uE90C";

        public const string Bed = "\uE90D";

        public const string Bluetooth = "\uE901";

        public const string Boxcogarrow = "\uE961";

        public const string Buildings = "\uE90E";

        public const string Bulletlist = "\uE90F";

        public const string Burglar = "\uE96D";

        public const string Calendar = "\uE910";

        public const string Cancel = "\uE911";

        public const string Cancelcircle = "\uE912";

        public const string Chatbubbles = "\uE95C";

        /// <summary>
        /// Checkbox and Checkboxselected are separate characters, E96E and E96F, so showing the
        /// other state means swapping the whole string.
        /// </summary>
        public const string Checkbox = "\uE96E";

        public const string Checkboxselected = "\uE96F";

        public const string Checkcircle = "\uE913";

        public const string Checkcircleoutlined = "\uE914";

        public const string Checkmark = "\uE970";

        public const string Chevrondown = "\uE915";

        public const string Chevronleft = "\uE986";

        public const string Chevronright = "\uE987";

        public const string Chevronup = "\uE916";

        public const string Circle = "\uE971";

        public const string Clock = "\uE917";

        public const string Cog = "\uE95D";

        public const string Communication = "\uE984";

        public const string Cup = "\uE919";

        public const string Cyclingarrows = "\uE91A";

        public const string Devicecommunicationup = "\uE91B";

        public const string Dialpad = "\uE958";

        public const string Directions = "\uE995";

        public const string Door = "\uE972";

        public const string Doorhandleup = "\uE97E";

        public const string Doubledoors = "\uE902";

        public const string Emergency = "\uE973";

        /// <summary>
        /// Exitfullscreen (E988) and Fullscreen (E989) have adjacent codes even though their names
        /// sit far apart in this list.
        /// </summary>
        public const string Exitfullscreen = "\uE988";

        public const string Face = "\uE91D";

        public const string Faceglasses = "\uE91E";

        public const string Fall = "\uE985";

        public const string Fire = "\uE91F";

        public const string Floppy = "\uE964";

        public const string Fontsize = "\uE981";

        public const string Footprint = "\uE920";

        public const string Fullscreen = "\uE989";

        public const string Gesture = "\uE98A";

        public const string Globe = "\uE921";

        public const string Globeoff = "\uE980";

        public const string Graphbars = "\uE922";

        public const string Hamburger = "\uE998";

        public const string Hand = "\uE923";

        public const string Handheart = "\uE924";

        public const string Handheartoutlined = "\uE925";

        public const string Handplus = "\uE926";

        public const string Handplusoutlined = "\uE927";

        public const string Handpunch = "\uE974";

        public const string Heart = "\uE928";

        public const string Heartoutlined = "\uE929";

        public const string House = "\uE92A";

        public const string Infocircle = "\uE92B";

        public const string Keysafe = "\uE903";

        public const string Knock = "\uE959";

        public const string Locationpin = "\uE92C";

        public const string Locationpincircleoutline = "\uE96C";

        public const string Loggedin = "\uE99A";

        public const string Login = "\uE92D";

        public const string Logout = "\uE92E";

        /// <summary>
        /// Of the three loudspeaker variants, Loudspeaker and Loudspeakeroff are E92F and E930,
        /// while Loudspeakermute sits apart at E98B.
        /// </summary>
        public const string Loudspeaker = "\uE92F";

        public const string Loudspeakermute = "\uE98B";

        public const string Loudspeakeroff = "\uE930";

        public const string Magnifyingglass = "\uE931";

        public const string Map = "\uE98C";

        public const string Medicinecabinet = "\uE907";

        public const string Medicinecabinetcircleoutline = "\uE96B";

        public const string Megaphone = "\uE982";

        public const string Mic = "\uE932";

        public const string Micoff = "\uE933";

        public const string Minus = "\uE992";

        public const string Mobiledevicepadlock = "\uE934";

        public const string Morevertical = "\uE935";

        public const string Nfc = "\uE904";

        public const string Notepadarrowright = "\uE965";

        public const string P = "\uE994";

        public const string Padcheckmark = "\uE936";

        /// <summary>
        /// The locked and unlocked padlocks are far apart in code, E905 and E937, and their
        /// circle-outline forms are E96A and E969.
        /// </summary>
        public const string Padlock = "\uE905";

        public const string Padlockcircleoutline = "\uE96A";

        public const string Padlockunlocked = "\uE937";

        public const string Padlockunlockedcircleoutline = "\uE969";

        public const string Padtext = "\uE938";

        public const string Paperplane = "\uE939";

        public const string Password = "\uE93A";

        public const string Pause = "\uE975";

        public const string Pausecircle = "\uE93B";

        public const string Pen = "\uE98D";

        public const string Pencircleoutline = "\uE968";

        public const string Penunderline = "\uE93C";

        public const string Person = "\uE93D";

        public const string Personoutlined = "\uE93E";

        public const string Phone = "\uE93F";

        public const string Phonecircleoutline = "\uE967";

        public const string Phonehangup = "\uE993";

        public const string Piechart = "\uE940";

        public const string Planning = "\uE997";

        public const string Play = "\uE976";

        public const string Plugcrossed = "\uE977";

        public const string Plus = "\uE941";

        public const string Pluscircleoutlined = "\uE942";

        public const string Positioncheckmark = "\uE978";

        public const string Positionplay = "\uE91C";

        public const string Positionstop = "\uE97F";

        public const string Press = "\uE95A";

        public const string Printer = "\uE98E";

        /// <summary>
        /// This is the only name here with an inner capital letter. C# names are case-sensitive, so
        /// references must write PushDoor exactly.
        /// </summary>
        public const string PushDoor = "\uE99B";

        public const string Qr = "\uE906";

        public const string Questionmarkcircle = "\uE962";

        /// <summary>
        /// Radiobutton and Radiobuttonselected are separate characters, E979 and E97A, in the same
        /// way as the checkbox pair.
        /// </summary>
        public const string Radiobutton = "\uE979";

        public const string Radiobuttonselected = "\uE97A";

        public const string Ribbon = "\uE943";

        public const string Sensor = "\uE944";

        public const string Silentmegaphone = "\uE999";

        public const string Sit = "\uE945";

        public const string Smartphoneportrait = "\uE95B";

        public const string Speechbubble = "\uE946";

        public const string Speechbubbleinfo = "\uE95E";

        public const string Speechbubbleoutlined = "\uE947";

        public const string Stop = "\uE948";

        public const string Stopsign = "\uE97B";

        /// <summary>
        /// Testicon holds E900, the lowest code in the class. The highest code, E99D, belongs to
        /// Arrowsapart, not to the last name in the list.
        /// </summary>
        public const string Testicon = "\uE900";

        public const string Threepeople = "\uE918";

        public const string Thumbsdown = "\uE98F";

        public const string Thumbsup = "\uE949";

        public const string Timer = "\uE94A";

        public const string Trail = "\uE996";

        public const string Trashbin = "\uE94B";

        public const string Twopeople = "\uE94C";

        public const string Verticalarrows = "\uE94D";

        public const string Videocall = "\uE990";

        public const string Videocamera = "\uE94E";

        /// <summary>
        /// The circle-outline variants spread through the list take the consecutive codes E966 to
        /// E96C: video camera, phone, pen, unlocked padlock, padlock, medicine cabinet and location
        /// pin.
        /// </summary>
        public const string Videocameracircleoutline = "\uE966";

        public const string Videocameraoff = "\uE991";

        public const string Videocameraplus = "\uE97C";

        public const string Walk = "\uE94F";

        public const string Warningtriangle = "\uE950";

        public const string Wheelchair = "\uE951";

        /// <summary>
        /// Wifi, Wifiinfo and Wifioff take the consecutive codes E952, E953 and E954.
        /// </summary>
        public const string Wifi = "\uE952";

        public const string Wifiinfo = "\uE953";

        public const string Wifioff = "\uE954";

        public const string Wrench = "\uE955";

        public const string Zoomin = "\uE956";

        public const string Zoomout = "\uE957";
    }
}
