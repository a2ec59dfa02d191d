/// F# types that the tests serialize through the generated code.
namespace FSharpTypes

type Wrappers =
    { List: int list
      Map: Map<string, int>
      Set: Set<string>
      Some: int option
      None: string option
      ValueSome: int voption
      ValueNone: int voption
      Ok: Result<int, string>
      Error: Result<int, string>
      Unit: unit }

type Employee = { Name: string; Age: int; Nickname: string option }

type Email = Email of string

type Shape =
    | Circle of radius: float
    | Rectangle of width: float * height: float
    | Empty

[<Struct>]
type Switch =
    | Off
    | On of level: int
