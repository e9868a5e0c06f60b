using Belbeno.Oik.Web.Infrastructure.Services;
using MediatR;

namespace Belbeno.Oik.Web.Features.User;

/// <summary>
/// Signs the current user out: the session's TM connection closes and its token stops working.
/// </summary>
public class CommandLogout
{
	public class Request : IRequest
	{
	}

	public class Handler : AsyncRequestHandler<Request>
	{
		private readonly UserService _userService;
		private readonly UserSessions _sessions;

		public Handler(UserService userService, UserSessions sessions)
		{
			_userService = userService;
			_sessions = sessions;
		}

		protected override Task Handle(Request request, CancellationToken cancellationToken)
		{
			_sessions.SignOut(_userService.CurrentSessionId);
			return Task.CompletedTask;
		}
	}
}
