/*
 * Declares the class SharedWeb with a parameterless constructor and no other members, so instances
 * hold no state.
 */
using FluentValidation;
using Belbeno.Oik.Web.Features;
using Belbeno.Oik.Web.Infrastructure;
using Belbeno.Oik.Web.Infrastructure.Extensions;
using Belbeno.Oik.Web.Infrastructure.Models;
using MediatR;
using Microsoft.AspNetCore.Mvc;

namespace Belbeno.Oik.Web
{
    public class SharedWeb
    {
        public SharedWeb()
        {
        }
    }
}
