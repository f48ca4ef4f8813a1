/*
 * Enums for app modes. ModeIntention pairs an Edit or Play prefix with a purpose and has undefined
 * first as its default. The one-line enums list mode checks, boolean combinations of those checks,
 * study publish states and a report visibility toggle.
 */
namespace Assets.Scripts.CL
{
	public enum ModeIntention
	{
		undefined,
		Edit_ContentCreation,
		Edit_ReviewAndEdit,
		Edit_DraftModeration,
		Edit_ContentModeration,
		Play_PlayAuthored,
		Play_PlayNonAuthored,
		Play_PreviewAsAuthor,
		Play_PreviewAsEditor,
		Play_PreviewDraftAsModerator,
		Play_PreviewContentAsModerator
	}

	public enum ModeCheck         {IsEdit,      IsPlay,      IsDemo,      IsReport,      NotEdit,      PlayOrDemo,      EditOrDemo}
    public enum ModeCheckBool     {EditAnd,     EditOr,      EditXor,     EditIs,        NotEditAnd,   PlayAnd,         NotReportAnd}
	public enum StudyStatus       {undefined,   written,     forPublish,  published,     changed}
	public enum ShowInReport      {Hide,        Show}

}
