using System.Collections.Generic;

namespace RalteRia.Data.Entity
{
    /// <summary>
    /// One question to the clerk; the answer comes back as a CHandShakeAnswerLine with the same
    /// sKey. With Options set, the answer is the Key of the chosen option.
    /// </summary>
    public class CHandShakeQuestionsLine
    {
        public string sKey;
        public int iType;
        public string sQuestion;
        public List<MyKeyValue> Options;
    }

    public class CHandShakeAnswerLine
    {
        public string sKey;
        public string sAnswer;
    }
}
