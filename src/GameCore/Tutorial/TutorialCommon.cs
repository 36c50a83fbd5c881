namespace GameCore.Tutorial
{
    /// <summary>
    /// Tutorial area numbers for UITutorial.Init_OneTimeTutorial: 4 is the lair (boss fight),
    /// 7 the boss intro, as UITutorial.InitTutorial shows them.
    /// </summary>
    public static class TutorialCommon
    {
        public static class KindTutorial
        {
            public const int Boss = 4;
            public const int Intro = 7;
        }
    }
}
